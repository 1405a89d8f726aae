using Microsoft.ConfigurationManagement.ManagementProvider.WqlQueryEngine;
using Xunit;

namespace ConsolePlugin.Tests
{
    public class ConsoleWQLConnectorTests
    {
        [Fact]
        public void ConnectToAKnownSiteServerGivesItsSiteCode()
        {
            // SiteCodes is keyed by site server name, so the connection made to that name carries
            // this code back out through getSmsSiteCode.
            WqlConnectionManager.SiteCodes["primary-01"] = "P01";
            var connector = new ConsoleWQLConnector();

            Assert.Equal("P01", connector.getSmsSiteCode(connector.Connect("primary-01")));
        }

        [Fact]
        public void AnUnreachableServerOrNoConnectionGivesAnEmptySiteCode()
        {
            var connector = new ConsoleWQLConnector();

            // No site code is registered for this name, so Connect gives null. getSmsSiteCode then
            // gives an empty string rather than null, as it does for null.
            var connection = connector.Connect("unknown-01");

            Assert.Null(connection);
            Assert.Equal("", connector.getSmsSiteCode(connection));
            Assert.Equal("", connector.getSmsSiteCode(null));
        }
    }
}

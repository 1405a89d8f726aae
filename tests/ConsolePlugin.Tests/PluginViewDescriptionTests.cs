using System;
using System.Drawing;
using Microsoft.ConfigurationManagement.AdminConsole;
using Xunit;

namespace ConsolePlugin.Tests
{
    public class PluginViewDescriptionTests
    {
        [Fact]
        public void TryInitializeRecordsTheConnectedSiteServer()
        {
            var description = new PluginViewDescription();
            var node = new ConsoleParentNode { RootConnectionNode = new ConnectionNode { ConnectedServerName = "site-server-01" } };

            // Both description arguments may be null.
            Assert.True(description.TryInitialize(node, null, null));

            // SiteServer is static on ConsoleContext, so tests that set or read it share one
            // value.
            Assert.Equal("site-server-01", ConsoleContext.SiteServer);
            Assert.Equal(typeof(PluginViewController), description.TypeOfViewController);
        }

        [Fact]
        public void TryInitializeWithAnotherScopeNodeThrowsBeforeRecording()
        {
            ConsoleContext.SiteServer = "earlier";

            // A plain ScopeNode is not a ConsoleParentNode. The cast fails before SiteServer is
            // written, so the earlier value is kept.
            Assert.Throws<InvalidCastException>(() => new PluginViewDescription().TryInitialize(new ScopeNode(), null, null));

            Assert.Equal("earlier", ConsoleContext.SiteServer);
        }

        [Fact]
        public void NodeIconIsAnEmbeddedIcon()
        {
            Icon icon = Properties.Resources.dsdp_torritix_logo_73;

            Assert.Equal(16, icon.Width);
        }
    }
}

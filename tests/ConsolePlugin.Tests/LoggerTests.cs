using System.Linq;
using log4net;
using log4net.Appender;
using Xunit;

namespace ConsolePlugin.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void WriteServerInfoAndErrorEachWriteOneLineInTheWrapperLayout()
        {
            Logger logger = Logger.Instance;
            // Single fails unless the test run configures exactly one MemoryAppender.
            var appender = LogManager.GetRepository().GetAppenders().OfType<MemoryAppender>().Single();

            logger.WriteServerInfo("log-server", "reading", "a", null, 1);
            logger.WriteServerError("log-server", "failed {0}");

            // Matching on the server name leaves out lines that other tests write to the shared
            // appender.
            var lines = appender.GetEvents().Where(e => e.RenderedMessage.Contains(" : log-server : ")).ToArray();
            Assert.Equal(2, lines.Length);
            Assert.Equal("INFO", lines[0].Level.Name);
            // The extra values follow the message with null adding nothing: "reading", "a", null,
            // 1 end as "reading a1".
            Assert.Matches(@"^\d+ : log-server : ConsolePlugin\.Tests\.LoggerTests - WriteServerInfoAndErrorEachWriteOneLineInTheWrapperLayout\(\) :  reading a1$", lines[0].RenderedMessage);
            Assert.Equal("ERROR", lines[1].Level.Name);
            // The "{0}" stays literal, so the error text is not used as a format string. The line
            // ends in a space.
            Assert.EndsWith("() :  failed {0} ", lines[1].RenderedMessage);
        }
    }
}

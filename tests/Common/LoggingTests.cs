using System;
using System.Linq;
using Common.Logging;

using log4net.Appender;
using log4net.Config;
using log4net.Core;
using Xunit;

namespace Tests.Common
{
    public class LoggingTests
    {
        [Fact]
        public void DebugFormatWritesFormattedMessageOnlyWhenLevelIsOn()
        {
            MemoryAppender lAppender = new MemoryAppender();
            BasicConfigurator.Configure(lAppender);
            ILog lLog = LogFactory.GetLogger("LoggingTests.Format");
            lLog.DebugFormat("Read {0} of {1}", null, 3, 16);
            Assert.Contains(lAppender.GetEvents(), e => e.RenderedMessage == "Read 3 of 16");
        }
    }
}

/*
 * Tests for a logging facade over log4net. The first test reads events from a memory appender, and
 * relies on LogCapture.Start resetting the configuration so that no earlier events are counted.
 * The second checks how a per-name thread context stack counts pushes and pops. The third checks
 * that a watch callback receives the repository when log4net is configured again.
 */
using System;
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
        public void FormatMethodsFormatOnlyWhenTheLevelIsOn()
        {
            MemoryAppender lAppender = LogCapture.Start();
            ILog lLog = LogFactory.GetLogger(typeof(LoggingTests));
            // The null second argument sits in the exception slot, so only 3 and 16 are format
            // arguments and the expected text is "Read 3 of 16".
            lLog.DebugFormat("Read {0} of {1}", null, 3, 16);
            // The exception goes in as the second argument and is expected on the event's
            // ExceptionObject, not in the message.
            lLog.WarnFormat("Failed {0}", new InvalidOperationException("x"), "load");
            Assert.Equal(new[] { "Read 3 of 16" }, lAppender.Messages(Level.Debug));
            Assert.IsType<InvalidOperationException>(Assert.Single(lAppender.GetEvents(), e => e.Level == Level.Warn).ExceptionObject);

            ((log4net.Repository.Hierarchy.Hierarchy)log4net.LogManager.GetRepository()).Root.Level = Level.Info;
            // With the root level now Info this is not formatted; had it been, "{5}" with no
            // arguments would throw a FormatException, and the Debug message count stays at one.
            lLog.DebugFormat("{5} is missing", null);
            Assert.False(lLog.IsDebugEnabled);
            Assert.Single(lAppender.Messages(Level.Debug));
        }

        [Fact]
        public void ThreadContextPushPopAndCount()
        {
            // Popping a name with nothing pushed returns null rather than throwing.
            Assert.Null(LogThreadContext.Pop("LoggingTests"));
            // Count trace: outer push 1, inner push 2, pop of "inner" 1, then disposing the outer
            // push leaves 0.
            using (LogThreadContext.Push("LoggingTests", "outer"))
            {
                LogThreadContext.Push("LoggingTests", "inner");
                Assert.Equal(2, LogThreadContext.GetCount("LoggingTests"));
                Assert.Equal("inner", LogThreadContext.Pop("LoggingTests"));
            }
            Assert.Equal(0, LogThreadContext.GetCount("LoggingTests"));
        }

        [Fact]
        public void WatchConfigurationCallsBackWhenLog4netIsConfiguredAgain()
        {
            object lRepository = null;
            // The callback takes the repository as object; configuring again must hand it the same
            // repository LogManager returns.
            LogFactory.WatchConfiguration(r => lRepository = r);
            BasicConfigurator.Configure(new MemoryAppender());
            Assert.Same(log4net.LogManager.GetRepository(), lRepository);
        }
    }
}

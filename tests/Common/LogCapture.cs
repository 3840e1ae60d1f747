using System.Linq;
using log4net.Appender;
using log4net.Config;
using log4net.Core;

namespace Tests.Common
{
    // Configures log4net with a memory appender, so a test can read what the library logged.
    internal static class LogCapture
    {
        public static MemoryAppender Start()
        {
            log4net.LogManager.ResetConfiguration();
            MemoryAppender lAppender = new MemoryAppender();
            BasicConfigurator.Configure(lAppender);
            return lAppender;
        }

        public static string[] Messages(this MemoryAppender pAppender, Level pLevel)
        {
            return pAppender.GetEvents().Where(e => e.Level == pLevel).Select(e => e.RenderedMessage).ToArray();
        }
    }
}

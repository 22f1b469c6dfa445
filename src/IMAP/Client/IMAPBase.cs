using log4net;
using talnerex.SPS.Instrumentation;

namespace talnerex.SPS.MailServers.IMAP.Client
{
    /// <summary>
    /// Base of the IMAP client: writes its trace lines to log4net.
    /// </summary>
    public class IMAPBase
    {
        private static readonly ILog log = LoggerManager.GetLogger();

        public enum LogTypeEnum
        {
            INFO,
            WARN
        }

        public void Log(LogTypeEnum type, string message)
        {
            if (type == LogTypeEnum.WARN)
            {
                log.Warn(message);
            }
            else
            {
                log.Info(message);
            }
        }
    }
}

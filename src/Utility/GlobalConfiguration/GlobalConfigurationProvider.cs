namespace talnerex.SPS.Utility.GlobalConfiguration
{
    /// <summary>
    /// The process-wide configuration, set by the calling program.
    /// </summary>
    public class GlobalConfigurationProvider
    {
        private static readonly GlobalConfigurationProvider _instance = new GlobalConfigurationProvider();

        private readonly EMailRobotConfiguration _eMailRobotConfiguration = new EMailRobotConfiguration();

        public static GlobalConfigurationProvider Instance
        {
            get { return _instance; }
        }

        public EMailRobotConfiguration EMailRobotConfiguration
        {
            get { return _eMailRobotConfiguration; }
        }
    }

    public class EMailRobotConfiguration
    {
        /// <summary>
        /// Whether mails attached to a mail are stored as Outlook .msg files; false unless set.
        /// </summary>
        public bool StoreAttachedMailsAsMsg { get; set; }
    }
}

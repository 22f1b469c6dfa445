/*
 * Abstracts the switch for storing attached mails as .msg files; the concrete provider reads it
 * from the global configuration singleton on every access.
 */
using talnerex.SPS.Utility.GlobalConfiguration;

namespace talnerex.SPS.MailServers.IMAP.Client
{

	public abstract class EmailRobotConfigurationProvider
	{
		public abstract bool StoreAttachedMailsAsMsg { get; }
	}

	public class GlobalConfigurationEmailRobotConfigurationProvider : EmailRobotConfigurationProvider
	{
		public override bool StoreAttachedMailsAsMsg
		{
			get { return GlobalConfigurationProvider.Instance.EMailRobotConfiguration.StoreAttachedMailsAsMsg; }
		}
	}



}

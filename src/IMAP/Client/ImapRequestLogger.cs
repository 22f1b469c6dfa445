/*
 * Writes IMAP commands and replies to log files under a relative ImapLog directory, but only when
 * a boolean setting enables it. Each command adds a timestamped entry with its encoding to
 * Requests.log. Each reply goes to its own file named by a new GUID, and Requests.log records that
 * GUID so the two can be matched. File errors inside Log are caught and ignored.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Text;
using talnerex.SPS.Config;

namespace talnerex.SPS.MailServers.IMAP.Client
{
	internal static class ImapRequestLogger
	{
		public static void LogRequest(string command, Encoding encoding)
		{
			if (!IsEnabled)
			{
				return;
			}


			Log(MainLogFile,
				string.Format("Encoding: {0}", encoding),
				string.Format("Command: {0}", command));
		}

		public static void LogReply(ArrayList reply)
		{
			if (!IsEnabled)
			{
				return;
			}
			
			Guid g = Guid.NewGuid();

			if (reply != null)
			{
				Log(MainLogFile, string.Format("Reply in file: {0}", g));
				// Each reply element must be a string; the cast runs before Log's catch, so a
				// non-string element throws to the caller.
				Log(GetReplyFileName(g), reply.Cast<string>().ToArray());
			}
			else
			{
				Log(MainLogFile, "No reply");
			}
		}

		private static void Log(string fileName, params string[] messages)
		{
			if (messages == null)
			{
				return;
			}

			// Only the first message of a call gets a timestamp, so a command entry reads as a
			// timestamped Encoding line followed by an untimed Command line.
			bool timePrint=true;
			try
			{
				FileInfo info = new FileInfo(fileName);

				// The relative path resolves against the process's current directory, which is
				// created on first use.
				if (!info.Directory.Exists)
				{
					info.Directory.Create();
				}
			
				
				// The true argument appends, so entries accumulate across calls.
				using(StreamWriter writer = new StreamWriter(fileName, true))
				{
					foreach (string message in messages)
					{
						if (timePrint)
						{
							// "HH" is a 24-hour clock, so morning and evening times differ.
							writer.Write("{0:yyyy-MM-dd HH:mm:ss} ", DateTime.UtcNow);
							timePrint = false;
						}
						writer.WriteLine(message);
					}
				}
			}
			catch
			{
				
			}
		}

		private static string MainLogFile
		{
			get { return @"ImapLog\Requests.log"; }
		}

		private static string GetReplyFileName(Guid guid)
		{
			return string.Format(@"ImapLog\{0}.log", guid);
		}

		private static bool IsEnabled
		{
			// The setting is read on every call, with false passed as the default.
			get { return Provider.Settings.GetBoolean("talnerex.ServiceManager-enableImapLogging", false); }
		}
	}
}

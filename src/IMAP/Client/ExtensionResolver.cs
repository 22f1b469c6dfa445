/*
 * Maps a MIME content type to a file extension by reading the Extension value under the Windows
 * registry MIME database key.
 */
using System;
using Microsoft.Win32;
using talnerex.SPS.Utility;

namespace talnerex.SPS.MailServers.IMAP.Client
{
	public abstract class ExtensionResolver
	{
		public abstract string GetExtension(string contentType);
	}

	public class RegistryExtensionResolver : ExtensionResolver
	{
		public override string GetExtension(string contentType)
		{
			try
			{
				string extension = ConvertHelper.ParseString(Registry.GetValue(string.Format("HKEY_CLASSES_ROOT\\MIME\\Database\\Content Type\\{0}", contentType), "Extension", null));

				// A missing key, a value without a leading dot, or any exception all yield an
				// empty string.
				if (extension.StartsWith("."))
				{
					return extension;
				}
			}
			catch
			{
				
			}
			return string.Empty;
		}
	}
}

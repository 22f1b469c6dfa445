using System;
using System.IO;

namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// FileHelper
    /// </summary>
    public class FileHelper
    {
        /// <summary>
        /// Writes the messageContent into the specified file
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="messageContent">Content of the message.</param>
        public static void WriteToFile(string filePath, string messageContent)
        {
            // NeutralEncoding maps each char to one byte by keeping only its low 8 bits, so the
            // file holds exactly one byte per character of messageContent.
            var header = Helper.NeutralEncoding.GetBytes(messageContent);
            // Creates the file or overwrites it whole; nothing is appended.
            File.WriteAllBytes(filePath, header);
        }

        /// <summary>
        /// Deletes the file if it is there; a failure to delete is ignored.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public static void SafeDeleteFile(string filePath)
        {
            try
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}

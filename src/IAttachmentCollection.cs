using System.Collections;
using System.IO;

namespace talnerex.SPS.MailServers
{
    /// <summary>
    /// The attachments of an item on the server.
    /// </summary>
    public interface IAttachmentCollection : IEnumerable
    {
        int Count { get; }

        IAttachment this[int index] { get; }

        void Add(string name, Stream stream);

        void Refresh();

        void Remove(IAttachment attachment);

        void RemoveAt(int index);
    }
}

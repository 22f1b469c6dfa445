/*
 * Collects the header fields of a forwarded, embedded message and renders them as a localized
 * "forwarded message" text block. Most setters normalize their input through ProcessHeaderItem, so
 * null becomes an empty string and a leading colon and surrounding whitespace are removed. Setting
 * a non-empty Subject also records it in the shared static MessageRFC822.LastSubject. ToString
 * writes the start line and then a localized label line for each of To, From, Subject and Date
 * that is non-empty.
 */
using System;
using System.Text;

using talnerex.SPS.WebUI.Resources;

namespace talnerex.SPS.MailServers.IMAP.Client
{
	public class AttachmentMessageHeader
	{
		#region CTOR

		public AttachmentMessageHeader()
		{
			// The start line is built once per instance from the localized "ForwardedMessage"
			// text, so the resource lookup runs at construction.
			_startLine = String.Format("---------- {0} ----------", GetPageString("ForwardedMessage"));
		}

		#endregion CTOR

		public string Content
		{
			get { return _content; }
			set { _content = value; }
		}

		#region Props

		private string _content;
		private string _filename;

		public bool IsEmpty
		{
			// Only these six fields count; Charset, ContentDisposition, Filename, Content and
			// LastProcessedHeader do not affect emptiness. A field that was never set (null) and
			// one set to null (stored as "") are both empty.
			get { return string.IsNullOrEmpty(_to) && string.IsNullOrEmpty(_from) && string.IsNullOrEmpty(_subject) && string.IsNullOrEmpty(_date) && string.IsNullOrEmpty(_contentType) && string.IsNullOrEmpty(_contentTransferEncoding); }
		}

		private string _to;

		public string To
		{
			get { return _to; }
			set { _to = ProcessHeaderItem(value); }
		}

		private string _from;

		public string From
		{
			get { return _from; }
			set { _from = ProcessHeaderItem(value); }
		}


		private string _subject;

		public string Subject
		{
			get { return _subject; }
			set
			{
				_subject = ProcessHeaderItem(value);
				// A blank subject leaves the shared LastSubject unchanged, so it keeps the last
				// non-empty subject seen.
				if (string.IsNullOrEmpty(_subject) == false)
				{
					MessageRFC822.LastSubject = _subject;
				}
			}
		}

		private string _date;

		public string Date
		{
			get { return _date; }
			set { _date = ProcessHeaderItem(value); }
		}

		private string _contentType;

		public string ContentType
		{
			get { return _contentType; }
			set { _contentType = ProcessHeaderItem(value); }
		}

		private string _contentTransferEncoding;

		public string ContentTransferEncoding
		{
			get { return _contentTransferEncoding; }
			set { _contentTransferEncoding = ProcessHeaderItem(value); }
		}

		private string _lastProcessedHeader;

		public string LastProcessedHeader
		{
			get { return _lastProcessedHeader; }
			set { _lastProcessedHeader = value; }
		}

		private string _charset;

		public string Charset
		{
			get { return _charset; }
			set { _charset = ProcessHeaderItem(value); }
		}

		private string _contentDisposition;

		public string ContentDisposition
		{
			get { return _contentDisposition; }
			// Unlike most fields, ContentDisposition, Filename, Content and LastProcessedHeader
			// are stored raw, without colon stripping or trimming.
			set { _contentDisposition = value; }
		}

		private string _startLine;

		public string Filename
		{
			get { return _filename; }
			set { _filename = value; }
		}

		#endregion Props

		#region Override method

		public override string ToString()
		{
			// The two leading CRLFs separate this block from the text before it.
			StringBuilder header = new StringBuilder("\r\n\r\n" + _startLine);

			// Only these four fields are rendered, each with a localized label; ContentType,
			// Charset and the other fields never appear in the output.
			if (!string.IsNullOrEmpty(To))
			{
				header.AppendFormat("\r\n{0}: {1}", GetPageString("To"), To);
			}

			if (!string.IsNullOrEmpty(From))
			{
				header.AppendFormat("\r\n{0}: {1}", GetPageString("From"), From);
			}

			if (!string.IsNullOrEmpty(Subject))
			{
				header.AppendFormat("\r\n{0}: {1}", GetPageString("Subject"), Subject);
			}

			if (!string.IsNullOrEmpty(Date))
			{
				header.AppendFormat("\r\n{0}: {1}", GetPageString("Date"), Date);
			}

			header.Append("\r\n\r\n");

			return header.ToString();
		}

		#endregion Override method

		public static string GetPageString(string id)
		{
			return GRM.GetString(typeof(AttachmentMessageHeader), id);
		}

		#region Static Members

		private static string ProcessHeaderItem(string header)
		{
			// Example: ": text/plain " loses its colon to become " text/plain ", which is then
			// trimmed to "text/plain". The colon is checked before trimming, so " :x" keeps its
			// colon and becomes ":x".
			string data = header ?? string.Empty;

			if (data.StartsWith(":"))
			{
				data = data.Substring(1);
			}
			
			return data.Trim();
		}

		#endregion Static Members
	}
}

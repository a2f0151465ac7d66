/*
 * Holds one error's code, text, server and creation time in an XML-serializable form, with
 * equality that ignores the time and letter case.
 */
using System;
using System.Text;
using System.Xml.Serialization;

namespace EventCommonLib.ErrorProcessing
{
	[XmlInclude(typeof(CollectorError))]
	public class Error
	{
		public int Code;

		[XmlIgnore]
		public String Message = String.Empty;
		public String Server = String.Empty;
		public DateTime DateTime = DateTime.Now;

		public Error()
		{
		}

		public Error(int code, String message, String server_name)
		{
			Code = code;
			Message = message;
			Server = server_name;
		}

		/// <summary>
		/// The serializer skips Message and writes it here instead, as base64 of its UTF-16 bytes
		/// under the element name Message.
		/// </summary>
		[XmlElement(ElementName = "Message", DataType = "base64Binary")]
		public byte[] MessageXml
		{
			get
			{
				return Encoding.Unicode.GetBytes(Message);
			}
			set
			{
				Message = Encoding.Unicode.GetString(value);
			}
		}

		/// <summary>
		/// DateTime is not compared, so the same error recorded on different days counts as equal.
		/// </summary>
		public override Boolean Equals(Object obj)
		{
			Error other = obj as Error;
			if (other == null)
				return false;

			return Code == other.Code && Message.Equals(other.Message, StringComparison.OrdinalIgnoreCase)
				&& Server.Equals(other.Server, StringComparison.OrdinalIgnoreCase);
		}

		public override int GetHashCode()
		{
			return Code.GetHashCode() ^ Message.GetHashCode();
		}
	}
}

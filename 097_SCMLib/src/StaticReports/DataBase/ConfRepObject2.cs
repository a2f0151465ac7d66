/*
 * Holds the identity fields of a configuration object together with its session, item and property
 * values, and estimates its memory footprint. Name and path are kept as UTF-8 byte arrays and
 * decoded again on every read, while the other strings are kept as given.
 */
using System.Collections.Generic;
using SCMLib.StateInTime.StateInTimeUpload;

namespace SCMLib.StaticReports.DataBase
{
	internal class ConfRepObject2 : IConfRepObject2, IConfRepObject
	{
		public ConfRepObject2()
		{
		}

		/// <summary>
		/// Each field is costed differently. The GUID counts two bytes per character, so 36
		/// characters give 72. Name and path count their UTF-8 byte length. SID and type count one
		/// per character. Null fields add nothing, and property values are not counted.
		/// </summary>
		public virtual int Size
		{
			get
			{
				int num = 0;
				if (this.objectGuid != null)
				{
					num += 2 * this.objectGuid.Length;
				}
				if (this.objectNameBytes != null)
				{
					num += this.objectNameBytes.Length;
				}
				if (this.objectPathBytes != null)
				{
					num += this.objectPathBytes.Length;
				}
				if (this.objectSid != null)
				{
					num += this.objectSid.Length;
				}
				if (this.objectType != null)
				{
					num += this.objectType.Length;
				}
				return num;
			}
		}

		public bool Hidden
		{
			get
			{
				return this.hidden;
			}
			set
			{
				this.hidden = value;
			}
		}

		public string ObjectGUID
		{
			get
			{
				return this.objectGuid;
			}
			set
			{
				this.objectGuid = value;
			}
		}

		/// <summary>
		/// Each read builds a new string from the stored bytes. A null value passed to the setter
		/// is rejected by the encoder.
		/// </summary>
		public string ObjectName
		{
			get
			{
				return System.Text.Encoding.UTF8.GetString(this.objectNameBytes);
			}
			set
			{
				this.objectNameBytes = System.Text.Encoding.UTF8.GetBytes(value);
			}
		}

		public string ObjectPath
		{
			get
			{
				return System.Text.Encoding.UTF8.GetString(this.objectPathBytes);
			}
			set
			{
				this.objectPathBytes = System.Text.Encoding.UTF8.GetBytes(value);
			}
		}

		public string ObjectSid
		{
			get
			{
				return this.objectSid;
			}
			set
			{
				this.objectSid = value;
			}
		}

		public string ObjectType
		{
			get
			{
				return this.objectType;
			}
			set
			{
				this.objectType = value;
			}
		}

		public IConfRepSession Session
		{
			get
			{
				return this.session;
			}
			set
			{
				this.session = value;
			}
		}

		public long ObjectId
		{
			get
			{
				return this.objectId;
			}
			set
			{
				this.objectId = value;
			}
		}

		public IConfRepItem Item
		{
			get
			{
				return this.item;
			}
			set
			{
				this.item = value;
			}
		}

		/// <summary>
		/// The list is created once with the object and has no setter. Callers add to this same
		/// list.
		/// </summary>
		public System.Collections.Generic.IList<IConfRepPropertyValue> PropertyValues
		{
			get
			{
				return this.propertyValues;
			}
		}

		private bool hidden;

		private string objectGuid;

		private byte[] objectNameBytes;

		private byte[] objectPathBytes;

		private string objectSid;

		private string objectType;

		private IConfRepSession session;

		private long objectId;

		private IConfRepItem item;

		/// <summary>
		/// Owned by this object for its whole lifetime.
		/// </summary>
		private readonly System.Collections.Generic.IList<IConfRepPropertyValue> propertyValues = new System.Collections.Generic.List<IConfRepPropertyValue>();
	}
}

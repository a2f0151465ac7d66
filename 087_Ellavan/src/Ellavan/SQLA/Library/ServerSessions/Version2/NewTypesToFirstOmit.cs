/*
 * Serializable pair of a type string and a property string. An implicit conversion lets a Version1
 * object of the same name be used wherever this type is expected.
 */
using System;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
	[Serializable]
	public partial class NewTypesToFirstOmit
	{
		public NewTypesToFirstOmit(string type, string property)
		{
			this.m_type = type;
			this.m_property = property;
		}
		private string m_type = string.Empty;
		/// <summary>
		/// Gets or sets the type.
		/// </summary>
		/// <value>The type.</value>
		public string Type
		{
			get { return this.m_type; }
			set { this.m_type = value; }
		}

		private string m_property = string.Empty;
		/// <summary>
		/// Gets or sets the property.
		/// </summary>
		/// <value>The property.</value>
		public string Property
		{
			get { return this.m_property; }
			set { this.m_property = value; }
		}

        public static implicit operator NewTypesToFirstOmit(SQLCRLib.ServerSessions.Version1.NewTypesToFirstOmit old)
        {
            // Copies only Property and Type from the Version1 object; a null source fails when its
            // Property is read.
            var n = new NewTypesToFirstOmit();
            n.Property = old.Property;
            n.Type = old.Type;
            return n;
        }
	}
}

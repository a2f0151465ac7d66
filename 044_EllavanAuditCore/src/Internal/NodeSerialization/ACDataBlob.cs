/*
 * Holds blob bytes in a managed List<byte>. SetData replaces the contents, or extends them when
 * bAppend is set, GetData returns a new array copy, and ToString decodes the bytes as UTF-8.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ellavan.AuditCore.Internal.NodeSerialization
{
	internal class ACDataBlob : Ellavan.AuditCore.NodeSerialization.IACBlob
	{
		public ACDataBlob()
		{
			m_data = new List<byte>();
		}

		public ACDataBlob(byte[] srcData)
		{
			m_data = new List<byte>(srcData);
		}

		public virtual byte[] GetData()
		{
			return m_data.ToArray();
		}

		public virtual uint GetSize()
		{
			return (uint)(m_data.Count);
		}

		public virtual void SetData(byte[] srcData, bool bAppend)
		{
			if (srcData == null)
				_ = (Hrx)HRes.E_INVALIDARG;
			if (!bAppend)
				m_data.Clear();
			// Inserting at Count appends; after Clear the inserted bytes become the whole content.
			m_data.InsertRange(m_data.Count, srcData);
		}

		public virtual void SetData(Ellavan.AuditCore.NodeSerialization.IACBlob srcData, bool bAppend)
		{
			if (srcData == null)
				_ = (Hrx)HRes.E_INVALIDARG;
			this.SetData(srcData.GetData(), bAppend);
		}

		#region object override

		public override string ToString()
		{
			return System.Text.Encoding.UTF8.GetString(m_data.ToArray());
		}

		#endregion

		public uint Size 
		{ 
			get { return GetSize(); } 
		}

		private List<byte> m_data;
	}
}

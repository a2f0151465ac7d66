/*
 * Carries four string values, an XSLT pack mode, a collector GUID, a working directory and a
 * managed object GUID, as plain get/set properties over private fields. Each starts as null and is
 * stored exactly as assigned, with no validation.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
	internal class CollectorDataArgs
	{
		private string m_strXSLTPackMode = null;
		private string m_strCollectorGuid = null;
		private string m_strWorkingDirectory = null;
		private string m_strManagedObjectGUID = null;

		public string XSLTPackMode
		{
			get { return this.m_strXSLTPackMode; }
			set { this.m_strXSLTPackMode = value; }
		}

		public string CollectorGuid
		{
			get { return this.m_strCollectorGuid; }
			set { this.m_strCollectorGuid = value; }
		}

		public string WorkingDirectory
		{
			get { return this.m_strWorkingDirectory; }
			set { this.m_strWorkingDirectory = value; }
		}

		public string ManagedObjectGUID
		{
			get { return this.m_strManagedObjectGUID; }
			set { this.m_strManagedObjectGUID = value; }
		}
	}
}

/*
 * Holds settings for one managed object (two names, credentials, a domain and an MoType), each a
 * plain get/set property over a private field with no validation.
 */
namespace Ellavan.PEA.Library
{
	public class ManagedObjectSettings
	{
		public string NameGuid
		{
			get { return _nameGuid; }
			set { _nameGuid = value; }
		}
		public string NameUi
		{
			get { return _nameUi; }
			set { _nameUi = value; }
		}
		public Credentials Credentials
		{
			get { return _credentials; }
			set { _credentials = value; }
		}
		public string Domain
		{
			get { return _domain; }
			set { _domain = value; }
		}
		public MoType MoType
		{
			get { return _moType; }
			set { _moType = value; }
		}
		private string _nameGuid;
		private string _nameUi;
		private Credentials _credentials;
		private string _domain;
		private MoType _moType;
	}
}

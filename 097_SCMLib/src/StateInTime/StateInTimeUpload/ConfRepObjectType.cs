/*
 * Wraps one object type name, empty by default; ConfRepPropertyValue creates one from a string or
 * with this empty default.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
	public class ConfRepObjectType : IConfRepObjectType
	{
		private string _objectTypeName;

		public string ObjectTypeName
		{
			get
			{
				return _objectTypeName;
			}
			set
			{
				_objectTypeName = value;
			}
		}

		public ConfRepObjectType(string sObjectTypeName)
		{
			ObjectTypeName = sObjectTypeName;
		}

		public ConfRepObjectType()
		{
			ObjectTypeName = string.Empty;
		}
	}
}

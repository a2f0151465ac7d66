/*
 * Extends ConfRepObject with a security value, which starts as a new ConfRepSecurityValue.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
	public class ConfRepSecurityObject : ConfRepObject, IConfRepSecurityObject, IConfRepObject
	{
		private IConfRepSecurityValue _securityValue = new ConfRepSecurityValue();

		public IConfRepSecurityValue Security
		{
			get
			{
				return _securityValue;
			}
			set
			{
				_securityValue = value;
			}
		}

		/// <summary>
		/// The base parameterless constructor runs first and its defaults are then overwritten.
		/// ObjectId is not copied and stays 0, and the same property value references are added
		/// here, not clones.
		/// </summary>
		public ConfRepSecurityObject(IConfRepObject obj)
		{
			base.Session = obj.Session;
			base.Item = obj.Item;
			base.ObjectType = obj.ObjectType;
			base.ObjectName = obj.ObjectName;
			base.ObjectGUID = obj.ObjectGUID;
			base.ObjectPath = obj.ObjectPath;
			base.ObjectSid = obj.ObjectSid;
			foreach (IConfRepPropertyValue propertyValue in obj.PropertyValues)
			{
				base.PropertyValues.Add(propertyValue);
			}
		}

		public ConfRepSecurityObject()
		{
		}
	}
}

/*
 * Names one property by an original name and a working name, with a flag saying whether it holds a
 * single value; ConfRepPropertyValue builds one of these from strings.
 */
namespace SCMLib.StateInTime.StateInTimeUpload
{
	public class ConfRepObjectProperty : IConfRepObjectProperty
	{
		private string _objectOriginalPropertyName;

		private string _objectPropertyName;

		private bool _isSingleValued;

		public string ObjectOriginalPropertyName
		{
			get
			{
				return _objectOriginalPropertyName;
			}
			set
			{
				_objectOriginalPropertyName = value;
			}
		}

		public string ObjectPropertyName
		{
			get
			{
				return _objectPropertyName;
			}
			set
			{
				_objectPropertyName = value;
			}
		}

		public bool IsSingleValued
		{
			get
			{
				return _isSingleValued;
			}
			set
			{
				_isSingleValued = value;
			}
		}

		public ConfRepObjectProperty(string sObjectOriginalPropertyName, string sObjectPropertyName, bool isSingleValued)
		{
			ObjectPropertyName = sObjectPropertyName;
			ObjectOriginalPropertyName = sObjectOriginalPropertyName;
			IsSingleValued = isSingleValued;
		}

		/// <summary>
		/// Leaves ObjectOriginalPropertyName null and sets IsSingleValued to true.
		/// </summary>
		public ConfRepObjectProperty(string sObjectPropertyName)
		{
			ObjectPropertyName = sObjectPropertyName;
			IsSingleValued = true;
		}

		/// <summary>
		/// Sets both names to empty strings, while IsSingleValued keeps its default of false,
		/// unlike the one-name constructor.
		/// </summary>
		public ConfRepObjectProperty()
		{
			ObjectPropertyName = string.Empty;
			ObjectOriginalPropertyName = string.Empty;
		}
	}
}

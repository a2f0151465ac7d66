/*
 * Pairs a property object with its current value and, optionally, an earlier value; all three are
 * plain settable properties that accept any value, including null.
 */
using SCMLib.StateInTime.StateInTimeUpload;

namespace SCMLib.StaticReports.DataBase
{
	public class ConfRepObjectPropertyValue : IConfRepObjectPropertyValue
	{
		/// <summary>
		/// Chains to the three-argument constructor with a null BeforeValue, so no earlier value is
		/// recorded.
		/// </summary>
		public ConfRepObjectPropertyValue(IConfRepObjectProperty ObjectProperty, string Value)
			: this(ObjectProperty, Value, null)
		{
		}

		public ConfRepObjectPropertyValue(IConfRepObjectProperty ObjectProperty, string Value, string BeforeValue)
		{
			this.ObjectProperty = ObjectProperty;
			this.Value = Value;
			this.BeforeValue = BeforeValue;
		}

		#region IConfRepObjectPropertyValue Members

		private IConfRepObjectProperty _ObjectProperty;
		public IConfRepObjectProperty ObjectProperty
		{
			get
			{
				return this._ObjectProperty;
			}
			set
			{
				this._ObjectProperty = value;
			}
		}

		private string _Value;
		public string Value
		{
			get
			{
				return this._Value;
			}
			set
			{
				this._Value = value;
			}
		}

		private string _BeforeValue;
		/// <summary>
		/// Null when built through the two-argument constructor and not set afterwards.
		/// </summary>
		public string BeforeValue
		{
			get
			{
				return this._BeforeValue;
			}
			set
			{
				this._BeforeValue = value;
			}
		}

		#endregion
	}
}

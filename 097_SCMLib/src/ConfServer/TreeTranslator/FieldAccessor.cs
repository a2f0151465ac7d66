/*
 * Adapts a reflected field to IFieldAccessor, so translation code treats fields and properties
 * alike. Name, type, TranslateMember lookup and value get/set all pass straight to the wrapped
 * FieldInfo.
 */
using System;
using System.Reflection;
namespace SCMLib.ConfServer.TreeTranslator
{
	class FieldAccessor : IFieldAccessor
	{
		public FieldAccessor(FieldInfo fi)
		{
			m_fi = fi;
		}

		public FieldInfo Info
		{
			get
			{
				return m_fi;
			}
		}
		#region IFieldAccessor Members

		public string Name
		{
			get	{ return Info.Name; }
		}

		public Type FieldType
		{
			get { return Info.FieldType; }
		}

		public TranslateMember GetTranslateAttribute()
		{
			// Returns null when the field has no TranslateMember. Attribute.GetCustomAttribute
			// throws if more than one is applied.
			return System.Attribute.GetCustomAttribute(Info, typeof(TranslateMember)) as TranslateMember;
		}

		public object GetValue(object instance)
		{
			return Info.GetValue(instance);
		}

		public void SetValue(object instance, object value)
		{
			Info.SetValue(instance, value);
		}

		#endregion

		private readonly FieldInfo m_fi;
	}
}

/*
 * Adapts a reflected property to IFieldAccessor, mirroring FieldAccessor. FieldType reports the
 * property type, and get/set pass null index arguments, so only non-indexed properties fit.
 */
using System;
using System.Reflection;
namespace SCMLib.ConfServer.TreeTranslator
{
	class PropertyAccessor : IFieldAccessor
	{
		public PropertyAccessor(PropertyInfo pi)
		{
			this.m_pi = pi; 
		}

		public PropertyInfo Info
		{
			get
			{
				return this.m_pi;
			}
		}
		#region IFieldAccessor Members

		public string Name
		{
			get
			{
				return Info.Name;
			}
		}

		public Type FieldType
		{
			get
			{
				return Info.PropertyType;
			}
		}

		public TranslateMember GetTranslateAttribute()
		{
			return System.Attribute.GetCustomAttribute(Info, typeof(TranslateMember)) as TranslateMember;
		}

		public object GetValue(object instance)
		{
			// A null index array means no indexer arguments; a property without a getter fails
			// here.
			return Info.GetValue(instance, null);
		}

		public void SetValue(object instance, object value)
		{
			Info.SetValue(instance, value, null);
		}

		#endregion

		private readonly PropertyInfo m_pi;
	}
}

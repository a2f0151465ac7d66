/*
 * Class attribute, repeatable per class, holding a Type that can also be replaced through its
 * setter.
 */
using System;
namespace SCMLib.ConfServer.TreeTranslator
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	class IncludeType : Attribute
	{
		internal IncludeType(Type type)
		{
			Type = type;
		}

		public Type Type
		{
			get
			{
				return m_type;
			}
			set
			{
				m_type = value;
			}
		}

		private Type m_type;
	}
}

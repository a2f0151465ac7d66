/*
 * Declares a class-level attribute that stores one name string, and a class may carry several of
 * them.
 */
using System;

namespace SCMLib.ConfServer.TreeTranslator
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	class TypeAttribute : Attribute
	{
		string m_Name;

		internal TypeAttribute(string name)
		{
			Name = name;
		}

		public string Name
		{
			get { return m_Name; }
			set { m_Name = value; }
		}
	}
}

// Stands in for PowerShell's PSObject: an object wrapped with the extra (note) properties the pipeline
// gives it, found by name; its text is the wrapped object's.
using System.Collections.Generic;

namespace System.Management.Automation
{
    public class PSObject
    {
        private readonly PSMemberInfoCollection<PSPropertyInfo> properties = new PSMemberInfoCollection<PSPropertyInfo>();

        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; private set; }

        public PSMemberInfoCollection<PSPropertyInfo> Properties
        {
            get { return properties; }
        }

        public override string ToString()
        {
            return BaseObject == null ? string.Empty : BaseObject.ToString();
        }
    }

    public class PSMemberInfoCollection<T> where T : PSPropertyInfo
    {
        private readonly List<T> members = new List<T>();

        /// <summary>The member of that name (case-insensitive, as PowerShell), else null.</summary>
        public T this[string name]
        {
            get { return members.Find(member => string.Equals(member.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public void Add(T member)
        {
            members.Add(member);
        }
    }

    public abstract class PSPropertyInfo
    {
        public abstract string Name { get; }

        public abstract object Value { get; set; }
    }

    public class PSNoteProperty : PSPropertyInfo
    {
        private readonly string name;

        public PSNoteProperty(string name, object value)
        {
            this.name = name;
            Value = value;
        }

        public override string Name
        {
            get { return name; }
        }

        public override object Value { get; set; }
    }
}

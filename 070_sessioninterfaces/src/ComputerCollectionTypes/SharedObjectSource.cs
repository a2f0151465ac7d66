using System;
using System.Xml.Serialization;

namespace sessioninterfaces.ComputerCollectionTypes
{
    /// <summary>
    /// Where the shared objects of a discovery entry come from: a computer name, an AD container,
    /// an address range, a list file or a file server.
    /// </summary>
    [Serializable]
    // The kinds the event log manager's scope list holds (003), so that its settings file can be written and read back.
    [XmlInclude(typeof(ComputerNameSource)), XmlInclude(typeof(IPRangeSource)), XmlInclude(typeof(ADContainerSource))]
    public abstract class SharedObjectSource : ICloneable
    {
        /// <summary>
        /// The text shown for the source in lists.
        /// </summary>
        public abstract string ToStringEx();

        /// <summary>
        /// The name of the kind of source.
        /// </summary>
        public abstract string SourceTypeName { get; }

        public abstract object Clone();

        /// <summary>
        /// True when the source can be used; otherwise false and the reason in str. A kind of
        /// source that checks nothing is always usable.
        /// </summary>
        public virtual bool Validate(out string str)
        {
            str = string.Empty;
            return true;
        }

        public bool Validate()
        {
            string str;
            return Validate(out str);
        }
    }

    /// <summary>
    /// A source known by a name alone.
    /// </summary>
    [Serializable]
    public abstract class NameSource : SharedObjectSource
    {
        private string _name;

        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        /// <summary>
        /// Help text shown beside the name box.
        /// </summary>
        public virtual string Hint
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// True when the name can be used; otherwise false and the reason in str.
        /// </summary>
        public override bool Validate(out string str)
        {
            bool isValid = !string.IsNullOrEmpty(Name);
            str = isValid ? string.Empty : "The name is empty.";
            return isValid;
        }

        public override string ToString()
        {
            return this._name;
        }

        public override string ToStringEx()
        {
            return this._name;
        }

        public override bool Equals(object other)
        {
            if (other != null && other.GetType() == this.GetType())
                return string.Equals(this.Name, ((NameSource)other).Name, StringComparison.OrdinalIgnoreCase);
            return false;
        }

        public override int GetHashCode()
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(this._name ?? string.Empty);
        }
    }

    /// <summary>
    /// One computer given by its name.
    /// </summary>
    [Serializable]
    public class ComputerNameSource : NameSource
    {
        public ComputerNameSource()
        {
        }

        public ComputerNameSource(string name)
        {
            Name = name;
        }

        public override string SourceTypeName
        {
            get { return "Computer name"; }
        }

        public override object Clone()
        {
            return new ComputerNameSource(Name);
        }
    }
}

using System;

namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// A property whose value changed from OldValue to NewValue.
    /// </summary>
    [Serializable]
    public class PropertyChange : IScDetail
    {
        public string Name { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }

        public virtual ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.PropertyChange; }
        }

        public PropertyChange Clone()
        {
            return (PropertyChange)MemberwiseClone();
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A property that appeared (no old value) or went away (no new value).
    /// </summary>
    [Serializable]
    public class DynamicPropertyChange : PropertyChange
    {
        public override ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.DynamicPropertyChange; }
        }
    }

    /// <summary>
    /// A change that was attempted and failed: the values it would have set.
    /// </summary>
    [Serializable]
    public class AttemptPropertyChange : PropertyChange
    {
        public override ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.AttemptPropertyChange; }
        }
    }

    /// <summary>
    /// A property that changed, named without its values.
    /// </summary>
    [Serializable]
    public class PropertyNameChange : IScDetail
    {
        public string Name { get; set; }

        public ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.PropertyName; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A multi-valued property: the values removed (OldValue) and added (NewValue).
    /// </summary>
    [Serializable]
    public class PropertyMultipleChange : IScDetail
    {
        public string Name { get; set; }
        public string OldValue { get; set; }
        public string NewValue { get; set; }

        public ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.PropertyMultipleChange; }
        }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A property of the changed object and its value, for the record's context.
    /// </summary>
    [Serializable]
    public class PropertyNameValue : IScDetail
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.PropertyNameValue; }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}

using System;

namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// A property whose value changed from OldValue to NewValue.
    /// </summary>
    [Serializable]
    public class PropertyChange : PropertyNameChange
    {
        public string OldValue { get; set; }
        public string NewValue { get; set; }

        public override ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.PropertyChange; }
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

        public virtual ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.PropertyName; }
        }

        public object Clone()
        {
            return MemberwiseClone();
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
    public class PropertyMultipleChange : PropertyChange
    {
        public override ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.PropertyMultipleChange; }
        }
    }

    /// <summary>
    /// A property of the changed object and its value, for the record's context.
    /// </summary>
    [Serializable]
    public class PropertyNameValue : PropertyNameChange
    {
        public string Value { get; set; }

        public override ScDetailsTypes DetailType
        {
            get { return ScDetailsTypes.PropertyNameValue; }
        }
    }
}

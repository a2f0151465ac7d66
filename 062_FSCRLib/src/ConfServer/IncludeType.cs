using System;

namespace FSCRLib.ConfServer
{
    /// <summary>
    /// This attribute allows polymorphism by marking derived types that must be written when the member is serialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    class IncludeType : Attribute
    {
        /// <summary>
        /// Used with AllowMultiple so one class can list several derived types to write.
        /// </summary>
        internal IncludeType(Type type)
        {
            this.type = type;
        }

        Type type;
        public Type Type { get { return type; } set { type = value; } }
    }
}

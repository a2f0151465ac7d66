using System;
using System.Reflection;

namespace SCMLib.ConfServer.TreeTranslator
{
    internal interface IFieldAccessor
    {
        void SetValue(object instance, object value);
        object GetValue(object instance);
        string Name { get; }
        Type FieldType { get; }
        TranslateMember GetTranslateAttribute();
    }
}

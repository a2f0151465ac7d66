using System;
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.ConfServer.TreeTranslator
{
    public interface INodeTranslator<T>
    {
        T WriteContainer(string name, T parent, WriteMode mode);
        void WritePrimitive(Type type, string name, object value, T parent);
        void WriteMultiPrimitive(Type itemType, string name, IEnumerable values, T parent);
        bool TryReadPrimitive(Type type, string name, T parent, out object result);
        bool TryReadMultiPrimitive(Type itemType, string name, T parent, out IEnumerable result);
        bool TryReadContainer(string name, T parent, out T child);
        IEnumerable<string> GetChildrenNames(T parent);
        IEnumerable<string> GetAttributeNames(T parent);
        string GetNodeType(T parent);
    }
}

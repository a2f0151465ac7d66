/*
 * Declares the public contract for a tree of named, typed nodes that carry typed attributes, along
 * with the option flags and callback shapes used when such trees are written out or read back.
 * IACNode provides navigation to the parent and to children by index or name, child creation and
 * removal, and attribute access through typed getters and setters. IACNodeAttribute holds one
 * value, either scalar or an MV array, with a modified marker. IKeyProperty and IDoubleKeyProperty
 * give the indexer shapes behind the Children and Attributes properties. Some option bits are
 * reused between formats.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.AuditCore
{
    /// <summary>
    /// Its only defined bit has the value 0x0200, the same as nsoXmlDontSaveDataTypes, which it
    /// mirrors on the reading side.
    /// </summary>
    [Flags]
    public enum NodeDeSerializationOpts
    {
        None = 0, //!< none
        ndsoXmlDontRestoreDataTypes = 0x0200 //!< When XML format is used only: Read all attribute values as strings without type recognition 
    }

    /// <summary>
    /// Backed by uint with implicit values 0, 1 and 2 in declaration order, so any cast to or from
    /// uint depends on that order.
    /// </summary>
    public enum NodeNameType : uint
    {
        nntName,
        nntPathToParent,
        nntPath
    }

    /// <summary>
    /// nsfNone is 0, so it is the value of any unset field of this type.
    /// </summary>
    public enum NodeSerializationFormat
    {
        nsfNone,
        nsfXml,
        nsfBinary
    }

    /// <summary>
    /// Bits 0x0100 and 0x0200 each carry two meanings, so a value cannot be read without knowing
    /// the format: 0x0300 means compress plus Base64 for binary, but pretty print plus no data
    /// types for XML.
    /// </summary>
    [Flags]
    public enum NodeSerializationOpts
    {
        None = 0, //!< none
        nsoSavePath = 0x0001, //!< save nodes with full paths to them
        nsoBinaryCompress = 0x0100, //!< When binary format is used only: ZLib-compress result
        nsoBinaryBase64 = 0x0200, //!< When binary format is used only: Convert result to Base64 
        /// <summary>
        /// Has the same value as nsoBinaryCompress, so a bitwise test for one also matches the
        /// other.
        /// </summary>
        nsoXmlPretty = 0x0100, //!< When XML format is used only: Pretty (with indents) print output 
        nsoXmlDontSaveDataTypes = 0x0200, //!< When XML format is used only: Don't save attribute value data types 
        nsoXmlAddBOM = 0x0400 //!< When XML format is used only: Add UTF-8 Byte Order Marker 
    }

    // stream data reader and writter
    public delegate int StreamReaderCallback_t(System.IO.Stream inStream, byte[] dstData, int desCount);

    /// <summary>
    /// Unlike the reader callback, this receives the whole byte array with no count or offset, and
    /// returns nothing.
    /// </summary>
    public delegate void StreamWriterCallback_t(System.IO.Stream outStream, byte[] srcData);

    //----------------------------------
    // Interfaces
    //----------------------------------

    // IACNodeAttribute

    public interface IACNodeAttribute
    {
        string GetName();
        bool IsModified();
        void SetModified(bool bModified);
        bool IsEmpty();
        AttributeType GetValueType();
        string GetString();
        int GetInt32();
        uint GetUInt32();
        long GetInt64();
        ulong GetUInt64();
        bool GetBool();
        Guid GetGuid();
        byte[] GetBinary();
        /// <summary>
        /// MV getters and setters work on arrays rather than single values; byte[] is instead
        /// handled as one binary value, and there is no MV byte form.
        /// </summary>
        string[] GetMVString();
        int[] GetMVInt32();
        uint[] GetMVUInt32();
        long[] GetMVInt64();
        ulong[] GetMVUInt64();
        bool[] GetMVBool();
        Guid[] GetMVGuid();
        void SetValue(string value);
        void SetValue(int value);
        void SetValue(uint value);
        void SetValue(long value);
        void SetValue(ulong value);
        void SetValue(bool value);
        void SetValue(Guid value);
        void SetValue(byte[] binary);
        void SetValue(string[] mvValue);
        void SetValue(int[] mvValue);
        void SetValue(uint[] mvValue);
        void SetValue(long[] mvValue);
        void SetValue(ulong[] mvValue);
        void SetValue(bool[] mvValue);
        void SetValue(Guid[] mvValue);

        // extended properties

        bool Empty { get; }
        /// <summary>
        /// Name, Modified and ValueType restate GetName, IsModified/SetModified and GetValueType as
        /// properties; Modified is the only one with a setter, and IsMV has no method form.
        /// </summary>
        string Name { get; }
        bool Modified { get; set; }
        AttributeType ValueType { get; }
        bool IsMV { get; }
    }

    /// <summary>
    /// A read-only indexer, giving lookup by key without exposing the underlying collection.
    /// </summary>
    public interface IKeyProperty<TKey, TValue>
    {
        TValue this[TKey key] { get; }
    }

    /// <summary>
    /// Adds a second indexer keyed by TKey2; if TKey1 and TKey2 were the same type, the two
    /// indexers would share a signature and calls would be ambiguous, so Children closes it over
    /// two distinct types, uint and string.
    /// </summary>
    public interface IDoubleKeyProperty<TKey1, TKey2, TValue> : IKeyProperty<TKey1, TValue>
    {
        TValue this[TKey2 key2] { get; }
    }

    // IACNode

    public interface IACNode : IDisposable, ICloneable
    {
        bool IsSame(IACNode otherNode);

        /// <summary>
        /// CloneNode takes an explicit recursion flag, unlike ShallowCopy and the Clone inherited
        /// from ICloneable, which returns object.
        /// </summary>
        IACNode CloneNode(bool bRecursive);
        IACNode ShallowCopy();

        string GetName();
        string GetPath();
        string GetNodeType();
        void SetName(string name);
        void SetType(string type);
        void SetPath(string path);

        /// <summary>
        /// Child counts and indexes are uint, so a count-down loop written as i &gt;= 0 never ends;
        /// count down with i &gt; 0 and use i - 1 instead.
        /// </summary>
        uint GetChildCount();

        IACNode CheckChildByIndex(uint nIndex);
        IACNode CheckChildByName(string name);
        IACNode GetChildByIndex(uint nIndex);
        IACNode GetChildByName(string name);
        IACNode GetParent();
        IACNode CheckParent();

        /// <summary>
        /// Three overloads create and return a new child, given no name, a name, or a name and
        /// type; the fourth attaches an existing node and returns nothing.
        /// </summary>
        IACNode AddChild();
        IACNode AddChild(string name);
        IACNode AddChild(string name, string type);
        void AddChild(IACNode child);

        IDictionary<string, IACNode> GetChildrenDict();

        void RemoveChild(IACNode child);

        void RemoveChildByIndex(uint nIndex);

        IACNodeAttribute CheckAttribute(string attrName);
        IACNodeAttribute GetAttribute(string attrName);

        /// <summary>
        /// Each typed attribute getter has a second overload that takes a defValue of the same
        /// type.
        /// </summary>
        string GetAttributeString(string attrName);
        string GetAttributeString(string attrName, string defValue);
        int GetAttributeInt32(string attrName);
        int GetAttributeInt32(string attrName, int defValue);
        uint GetAttributeUInt32(string attrName);
        uint GetAttributeUInt32(string attrName, uint defValue);
        long GetAttributeInt64(string attrName);
        long GetAttributeInt64(string attrName, long defValue);
        ulong GetAttributeUInt64(string attrName);
        ulong GetAttributeUInt64(string attrName, ulong defValue);
        bool GetAttributeBool(string attrName);
        bool GetAttributeBool(string attrName, bool defValue);
        Guid GetAttributeGuid(string attrName);
        Guid GetAttributeGuid(string attrName, Guid defValue);
        byte[] GetAttributeBinary(string attrName);
        byte[] GetAttributeBinary(string attrName, byte[] defValue);

        string[] GetAttributeMVString(string attrName);
        string[] GetAttributeMVString(string attrName, string[] defValue);
        int[] GetAttributeMVInt32(string attrName);
        int[] GetAttributeMVInt32(string attrName, int[] defValue);
        uint[] GetAttributeMVUInt32(string attrName);
        uint[] GetAttributeMVUInt32(string attrName, uint[] defValue);
        long[] GetAttributeMVInt64(string attrName);
        long[] GetAttributeMVInt64(string attrName, long[] defValue);
        ulong[] GetAttributeMVUInt64(string attrName);
        ulong[] GetAttributeMVUInt64(string attrName, ulong[] defValue);
        bool[] GetAttributeMVBool(string attrName);
        bool[] GetAttributeMVBool(string attrName, bool[] defValue);
        Guid[] GetAttributeMVGuid(string attrName);
        Guid[] GetAttributeMVGuid(string attrName, Guid[] defValue);

        void SetEmptyAttribute(string attrName);

        /// <summary>
        /// The SetAttribute overloads match IACNodeAttribute.SetValue one for one, with the
        /// attribute name first.
        /// </summary>
        void SetAttribute(string attrName, string sVal);
        void SetAttribute(string attrName, int iVal);
        void SetAttribute(string attrName, uint uVal);
        void SetAttribute(string attrName, long lVal);
        void SetAttribute(string attrName, ulong ulVal);
        void SetAttribute(string attrName, bool bVal);
        void SetAttribute(string attrName, Guid val);
        void SetAttribute(string attrName, byte[] binary);

        void SetAttribute(string attrName, string[] sVals);
        void SetAttribute(string attrName, int[] iVals);
        void SetAttribute(string attrName, uint[] uVals);
        void SetAttribute(string attrName, long[] lVals);
        void SetAttribute(string attrName, ulong[] ulVals);
        void SetAttribute(string attrName, bool[] bVals);
        void SetAttribute(string attrName, Guid[] vals);

        /// <summary>
        /// CreateAttribute has no Guid, binary or MV overloads, so those values go through
        /// SetAttribute or through SetValue on the returned attribute.
        /// </summary>
        IACNodeAttribute CreateAttribute(string attrName);
        IACNodeAttribute CreateAttribute(string attrName, string sVal);
        IACNodeAttribute CreateAttribute(string attrName, int iVal);
        IACNodeAttribute CreateAttribute(string attrName, uint uVal);
        IACNodeAttribute CreateAttribute(string attrName, long lVal);
        IACNodeAttribute CreateAttribute(string attrName, ulong ulVal);
        IACNodeAttribute CreateAttribute(string attrName, bool bVal);

        IDictionary<string, IACNodeAttribute> GetAttributesDict();

        void DeleteAttribute(string attrName);

        string ToStringPresentation(bool bRecursive);

        // extended properties

        // writable attributes

        string Name { get; set; }
        /// <summary>
        /// Property forms of GetName/SetName, GetNodeType/SetType and GetPath/SetPath; the method
        /// that sets the type is SetType, not SetNodeType.
        /// </summary>
        string NodeType { get; set; }
        string Path { get; set; }

        uint ChildCount { get; }

        /// <summary>
        /// Children looks up a child by uint position or by string, while Attributes looks up by
        /// string only.
        /// </summary>
        IDoubleKeyProperty<uint, string, IACNode> Children { get; }

        IKeyProperty<string, IACNodeAttribute> Attributes { get; }

        // children
        IDictionary<string, IACNode> ChildrenDict { get; }


        // attributes
        IDictionary<string, IACNodeAttribute> AttributesDict { get; }
    }
}

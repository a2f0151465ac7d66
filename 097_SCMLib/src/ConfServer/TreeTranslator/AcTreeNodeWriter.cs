/*
 * Maps values into an AcTreeNode tree and back for INodeTranslator. WriteContainer finds or makes
 * a named child node according to a WriteMode. The primitive writers store each simple .NET value
 * as a node attribute in one of the forms the attribute accepts: bool, int, long, uint, ulong or
 * string. The Try readers reverse the same encoding. Float and double keep their raw bits,
 * DateTime keeps its ticks and char becomes a one-character string. After every write, the changed
 * node is pushed to the optional config server through UpdateCs; reads never contact it.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;

namespace SCMLib.ConfServer.TreeTranslator
{
    internal class AcTreeNodeWriter : INodeTranslator<AcTreeNode>
    {
        /// <summary>
        /// cs may be null; then writes change only the in-memory tree.
        /// </summary>
        internal AcTreeNodeWriter(IConfigServer cs)
        {
            this._cs = cs;
        }
        public AcTreeNode WriteContainer(string name, AcTreeNode parent, WriteMode mode)
        {
            AcTreeNode child;

            if (parent.TryGetChildByName(name, out child))
            {
                switch (mode)
                {
                    case WriteMode.RequireNew:
                    case WriteMode.RequireExisting:
                        throw new InvalidOperationException(child.Name);
                    case WriteMode.UseExisting:
                        break;
                    // The old child is removed and disposed before a new one with the same name is
                    // made, so the result starts with no attributes or children.
                    case WriteMode.OverwriteExisting:
                        parent.RemoveChild(child);
                        child.Dispose();
                        child = parent.CreateChild(name);
                        break;
                }
            }
            else
            {
                switch (mode)
                {
                    case WriteMode.RequireExisting:
                        throw new InvalidOperationException(name);
                    case WriteMode.UseExisting:
                    case WriteMode.RequireNew:
                    case WriteMode.OverwriteExisting:
                        // Every mode except RequireExisting creates the missing child.
                        child = parent.CreateChild(name);
                        break;
                }
            }

            // The update is sent on every path that reaches here, including UseExisting on a child
            // that was already there.
            UpdateCs(child, EnumStoreMode.esmUpdate);

            return child;
        }

        public void WritePrimitive(Type type, string name, object value, AcTreeNode parent)
        {
            // A null value adds no attribute, so a later TryReadPrimitive on this name returns
            // false.
            if (value == null)
                return;

            // The attribute is added before the type is checked, so it already exists if the
            // default branch throws.
            var atr = parent.AddAttribute(name);

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    atr.SetValue((bool)value);
                    break;
                case TypeCode.Byte:
                    // Byte, UInt16, Int16 and SByte are widened to int, and TryReadPrimitive casts
                    // them back to their own type.
                    atr.SetValue((int)(Byte)value);
                    break;
                case TypeCode.UInt16:
                    atr.SetValue((int)(UInt16)value);
                    break;
                case TypeCode.Char:
                    atr.SetValue(PrimitiveToStringValue((Char)value));
                    break;
                case TypeCode.DateTime:
                    atr.SetValue(PrimitiveToInt64(((DateTime)value)));
                    break;
                case TypeCode.Double:
                    // Keeps the exact IEEE bits, for example 1.0 is stored as 0x3FF0000000000000.
                    atr.SetValue(BitConverter.DoubleToInt64Bits((double)value));
                    break;
                case TypeCode.Int16:
                    atr.SetValue((int)(Int16)value);
                    break;
                case TypeCode.SByte:
                    atr.SetValue((int)(SByte)value);
                    break;
                case TypeCode.Int32:
                    atr.SetValue((int)value);
                    break;
                case TypeCode.Int64:
                    atr.SetValue((Int64)value);
                    break;
                case TypeCode.Single:
                    atr.SetValue(PrimitiveToInt32((Single)value));
                    break;
                case TypeCode.String:
                    atr.SetValue((String)value);
                    break;
                case TypeCode.UInt32:
                    atr.SetValue((UInt32)value);
                    break;
                case TypeCode.UInt64:
                    atr.SetValue((UInt64)value);
                    break;
                // The attribute is added with no value. TryReadPrimitive then finds it and returns
                // DBNull.Value.
                case TypeCode.DBNull: 
                    break;
                
                default: throw new ArgumentOutOfRangeException(type.ToString());
            }

            // Attributes belong to the parent, so the parent is the node pushed to the config
            // server.
            UpdateCs(parent, EnumStoreMode.esmUpdate);
        }

        /// <summary>
        /// Writes a collection of simple values as one multi-valued attribute; a null collection
        /// writes nothing, as WritePrimitive does.
        /// </summary>
        public void WriteMultiPrimitive(Type itemType, string name, System.Collections.IEnumerable values, AcTreeNode parent)
        {
            if (values == null)
                return;

            var atr = parent.AddAttribute(name);

            switch (Type.GetTypeCode(itemType))
            {
                case TypeCode.Boolean:
                    // Map<T> casts every element straight to T, so an element of another boxed
                    // type throws InvalidCastException.
                    atr.SetValue(Map<bool>(values));
                    break;
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.Int16:
                case TypeCode.SByte:
                case TypeCode.Int32:
                    // Unboxing a boxed byte or short directly to int would throw, so
                    // Convert.ToInt32 widens whichever of the five types each element is.
                    atr.SetValue(Map<object, int>(values, v => Convert.ToInt32(v)));
                    break;
                case TypeCode.Char:
                    atr.SetValue(Map<char, string>(values, PrimitiveToStringValue));
                    break;
                case TypeCode.DateTime:
                    atr.SetValue(Map<DateTime, long>(values, PrimitiveToInt64));
                    break;
                case TypeCode.Double:
                    atr.SetValue(Map<double, long>(values, BitConverter.DoubleToInt64Bits));
                    break;
                case TypeCode.Int64:
                    atr.SetValue(Map<long>(values));
                    break;
                case TypeCode.Single:
                    atr.SetValue(Map<float, int>(values, PrimitiveToInt32));
                    break;
                case TypeCode.String:
                    atr.SetValue(Map<string>(values));
                    break;
                case TypeCode.UInt32:
                    atr.SetValue(Map<uint>(values));
                    break;
                case TypeCode.UInt64:
                    atr.SetValue(Map<ulong>(values));
                    break;
                // DBNull has no multi-valued form and lands here.
                default: throw new ArgumentOutOfRangeException(itemType.ToString());
            }

            UpdateCs(parent, EnumStoreMode.esmUpdate);
        }

        /// <summary>
        /// Reads a multi-valued attribute back as values of itemType; false when it is missing.
        /// </summary>
        public bool TryReadMultiPrimitive(Type itemType, string name, AcTreeNode parent, out System.Collections.IEnumerable result)
        {
            result = null;

            IACNodeAttribute atr;
            if (!parent.TryGetAttributeByName(name, out atr))
                return false;

            switch (Type.GetTypeCode(itemType))
            {
                case TypeCode.Boolean:
                    result = atr.GetMVBool();
                    break;
                case TypeCode.Byte:
                    // Narrow types come back as int32 values and are cast down, which reverses the
                    // widening done in WriteMultiPrimitive.
                    result = Map<int, Byte>(atr.GetMVInt32(), v => (Byte)v);
                    break;
                case TypeCode.UInt16:
                    result = Map<int, UInt16>(atr.GetMVInt32(), v => (UInt16)v);
                    break;
                case TypeCode.Int16:
                    result = Map<int, Int16>(atr.GetMVInt32(), v => (Int16)v);
                    break;
                case TypeCode.SByte:
                    result = Map<int, SByte>(atr.GetMVInt32(), v => (SByte)v);
                    break;
                case TypeCode.Int32:
                    result = atr.GetMVInt32();
                    break;
                case TypeCode.Char:
                    // Every stored string must be exactly one character, or StringToPrimitive32
                    // throws.
                    result = Map<string, char>(atr.GetMVString(), StringToPrimitive32);
                    break;
                case TypeCode.DateTime:
                    result = Map<long, DateTime>(atr.GetMVInt64(), Int64ToPrimitive64);
                    break;
                case TypeCode.Double:
                    result = Map<long, double>(atr.GetMVInt64(), BitConverter.Int64BitsToDouble);
                    break;
                case TypeCode.Int64:
                    result = atr.GetMVInt64();
                    break;
                case TypeCode.Single:
                    result = Map<int, float>(atr.GetMVInt32(), Int32ToPrimitive32);
                    break;
                case TypeCode.String:
                    result = atr.GetMVString();
                    break;
                case TypeCode.UInt32:
                    result = atr.GetMVUInt32();
                    break;
                case TypeCode.UInt64:
                    result = atr.GetMVUInt64();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(itemType.ToString());
            }

            return true;
        }

        public bool TryReadPrimitive(Type type, string name, AcTreeNode parent, out object result)
        {
            result = null;

            IACNodeAttribute atr;
            if (!parent.TryGetAttributeByName(name, out atr))
                return false;

            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Boolean:
                    result = (Boolean)atr.GetBool();
                    break;
                case TypeCode.Byte:
                    result = (Byte)atr.GetInt32();
                    break;
                case TypeCode.UInt16:
                    result = (UInt16)atr.GetInt32();
                    break;
                case TypeCode.Int32:
                    result = (Int32)atr.GetInt32();
                    break;
                case TypeCode.Char:
                    result = StringToPrimitive32(atr.GetString());
                    break;
                case TypeCode.DateTime:
                    result = Int64ToPrimitive64(atr.GetInt64());
                    break;
                // Only the attribute's existence matters here; its value is not read.
                case TypeCode.DBNull:
                    result = DBNull.Value;
                    break;
                case TypeCode.Double:
                    result = BitConverter.Int64BitsToDouble(atr.GetInt64());
                    break;
                case TypeCode.Int16:
                    result = (Int16)atr.GetInt32();
                    break;
                case TypeCode.SByte:
                    result = (SByte)atr.GetInt32();
                    break;
                case TypeCode.Int64:
                    result = (Int64)atr.GetInt64();
                    break;
                case TypeCode.Single:
                    result = Int32ToPrimitive32(atr.GetInt32());
                    break;
                case TypeCode.String:
                    result = (String)atr.GetString();
                    break;
                case TypeCode.UInt32:
                    result = (UInt32)atr.GetUInt32();
                    break;
                case TypeCode.UInt64:
                    result = (UInt64)atr.GetUInt64();
                    break;
                default: 
                    throw new ArgumentOutOfRangeException(type.ToString());
            }

            return true;
        }

        public bool TryReadContainer(string name, AcTreeNode parent, out AcTreeNode child)
        {
            return parent.TryGetChildByName(name, out child);
        }

        public IEnumerable<string> GetChildrenNames(AcTreeNode parent)
        {
            // Names are produced lazily as the caller iterates. Each child is disposed once its
            // name has been read, so only names leave this method.
            foreach (AcTreeNode child in parent.GetChildren())
            {
                string childName = child.Name;
                child.Dispose();
                yield return childName;
            }
        }

        public IEnumerable<string> GetAttributeNames(AcTreeNode parent)
        {
            return parent.GetAttributeNames();
        }

        public string GetNodeType(AcTreeNode parent)
        {
            return (parent.GetNodeType());
        }

        protected void UpdateCs(AcTreeNode node, EnumStoreMode mode)
        {
            // Without a config server the tree change stays local.
            if (_cs == null)
                return;

            node.WriteToCs(_cs, mode);
        }

        private static TOutput[] Map<TOutput>(System.Collections.IEnumerable src)
        {
            List<TOutput> list = new List<TOutput>();

            // The foreach casts each element to TOutput. Collecting into a new array means the
            // result no longer depends on the source sequence.
            foreach (TOutput element in src)
            {
                list.Add(element);
            }

            return list.ToArray();
        }

        private static TOutput[] Map<TInput, TOutput>(System.Collections.IEnumerable src, Converter<TInput, TOutput> converter)
        {
            List<TOutput> list = new List<TOutput>();

            foreach (TInput element in src)
            {
                list.Add(converter(element));
            }

            return list.ToArray();
        }

        private static long PrimitiveToInt64(DateTime val)
        {
            return val.Ticks;
        }

        private static int PrimitiveToInt32(float val)
        {
            // Reinterprets the float's four bytes as an int, for example 1.0f becomes 1065353216.
            // Int32ToPrimitive32 reverses it using the same byte order.
            return BitConverter.ToInt32(BitConverter.GetBytes(val), 0);
        }

        static float Int32ToPrimitive32(int val)
        {
            return BitConverter.ToSingle(BitConverter.GetBytes(val), 0);
        }

        private static char StringToPrimitive32(string val)
        {
            // Both "" and "ab" throw, because a char needs exactly one character.
            if (val.Length != 1)
                throw new ArgumentOutOfRangeException("conf_readonly_char", val, null);

            return val[0];
        }

        private static DateTime Int64ToPrimitive64(long val)
        {
            // Ticks are restored with Utc kind whatever kind was written. A Local value with ticks
            // T comes back as Utc with the same T and no time-zone shift.
            return new DateTime(val, DateTimeKind.Utc);
        }

        private static String PrimitiveToStringValue(char val)
        {
            return val.ToString();
        }


        private readonly IConfigServer _cs;
    }
}

using System;
using System.Runtime.InteropServices;
using Ellavan.AuditCore;

namespace Ellavan.AuditCore.Internal
{
    /// <summary>
    /// IACNodeAttribute implementation for data node object
    /// </summary>
    class ACDataNodeAttribute : IACNodeAttribute
    {
        /// <summary>
        /// A type given here is never stored; the value type is always read back from the native
        /// node, so a new attribute reports empty until a value is set.
        /// </summary>
        public ACDataNodeAttribute(IACNode owner, string name)
        : this(owner, name, AttributeType.atEmpty)
        {
        }

        public ACDataNodeAttribute(IACNode owner, string name, AttributeType type)
        {
            // Owner and name are both required because every call finds the attribute through the
            // owner's handle plus this name.
            if (owner == null || name == null)
            {
                Hrx.ThrowInvalidArg();
            }

            // This cast throws InvalidCastException when the owner is an IACNode that does not
            // also implement IACNodeInternal.
            m_owner = (IACNodeInternal)owner;
            m_name = name;
        }

        #region IACNodeAttribute operations
        /// <summary>
        /// return attribute's name
        /// </summary>
        public virtual string GetName()
        {
            return m_name;       
        }

        /// <summary>
        /// get modification flag of this attribute
        /// </summary>
        public virtual bool IsModified()
        {
            bool bModified = false;
            // The native result code is dropped, so a failed call reports the attribute as not
            // modified.
            Hrx hr = (Hrx)AcnGetModifiedState(GetNodeHandle(), m_name, out bModified);

            return bModified;
        }

        /// <summary>
        /// set modification flag of this attribute
        /// </summary>
        public virtual void SetModified(bool bModified)
        {
            // The native result code is dropped, so this method returns normally even when the
            // flag could not be set.
            Hrx hr = (Hrx)AcnSetModifiedState(GetNodeHandle(), m_name, bModified);
        }

        /// <summary>
        /// check if it has no assigned value
        /// </summary>
        public virtual bool IsEmpty()
        {
            // An attribute counts as empty when it is missing or its type cannot be read, because
            // GetValueType falls back to atEmpty in those cases.
            return GetValueType() == AttributeType.atEmpty;
        }

        /// <summary>
        /// get attribute value type
        /// </summary>
        public virtual Ellavan.AuditCore.AttributeType GetValueType()
        {
            Ellavan.AuditCore.AttributeType valType = Ellavan.AuditCore.AttributeType.atEmpty;
            // When the check fails, valType keeps its atEmpty default, and that default is what
            // the caller gets.
            Hrx hr = (Hrx)InternalNodeUtils.CheckAttribute(GetNodeHandle(), m_name, out valType);

            return valType;
        }

        /// <summary>
        /// get string value
        /// </summary>
        public virtual string GetString()
        {
            return InternalNodeUtils.GetAttrString(GetNodeHandle(), m_name);
        }

        /// <summary>
        /// get Int32 value
        /// </summary>
        public virtual int GetInt32()
        {
            return InternalNodeUtils.GetAttrInt32(GetNodeHandle(), m_name);
        }

        /// <summary>
        /// get UInt32 value
        /// </summary>
        public virtual uint GetUInt32()
        {
            return InternalNodeUtils.GetAttrUInt32(GetNodeHandle(), m_name);
        }

        /// <summary>
        /// get Int64 value
        /// </summary>
        public virtual long GetInt64()
        {
            return InternalNodeUtils.GetAttrInt64(GetNodeHandle(), m_name);
        }

        /// <summary>
        /// get UInt64 value
        /// </summary>
        public virtual ulong GetUInt64()
        {
            return InternalNodeUtils.GetAttrUInt64(GetNodeHandle(), m_name);
        }

        /// <summary>
        /// get bool value
        /// </summary>
        public virtual bool GetBool()
        {
            return InternalNodeUtils.GetAttrBool(GetNodeHandle(), m_name);
        }

        /// <summary>
        /// get Guid value
        /// </summary>
        public virtual Guid GetGuid()
        {
            return InternalNodeUtils.GetAttrGuid(GetNodeHandle(), m_name);
        }

        /// <summary>
        /// get binary data
        /// </summary>
        public virtual byte[] GetBinary()
        {
            // Binary data is read through the fixed-size multi-value path, so it comes back as one
            // byte array rather than as a scalar.
            return InternalNodeUtils.GetAttrFixedMV<byte>(GetNodeHandle(), m_name, AttributeType.atBlob);
        }


        /// <summary>
        /// get multivalued string value
        /// </summary>
        public virtual string[] GetMVString()
        {
            // Strings have a separate reader from fixed-size element types because their elements
            // are not all the same size.
            return InternalNodeUtils.GetAttrMVString(GetNodeHandle(), m_name, AttributeType.atMVString16);
        }

        /// <summary>
        /// get multivalued Int32 value
        /// </summary>
        public virtual int[] GetMVInt32()
        {
            return InternalNodeUtils.GetAttrFixedMV<Int32>(GetNodeHandle(), m_name, AttributeType.atMVInt32);
        }

        /// <summary>
        /// get multivalued UInt32 value
        /// </summary>
        public virtual uint[] GetMVUInt32()
        {
            return InternalNodeUtils.GetAttrFixedMV<UInt32>(GetNodeHandle(), m_name, AttributeType.atMVUInt32);
        }

        /// <summary>
        /// get multivalued Int64 value
        /// </summary>
        public virtual Int64[] GetMVInt64()
        {
            return InternalNodeUtils.GetAttrFixedMV<Int64>(GetNodeHandle(), m_name, AttributeType.atMVInt64);
        }

        /// <summary>
        /// get multivalued UInt64 value
        /// </summary>
        public virtual UInt64[] GetMVUInt64()        
        {
            return InternalNodeUtils.GetAttrFixedMV<UInt64>(GetNodeHandle(), m_name, AttributeType.atMVUInt64);
        }

        /// <summary>
        /// get multivalued bool value
        /// </summary>
        public virtual bool[] GetMVBool()
        {
            return InternalNodeUtils.GetAttrFixedMV<bool>(GetNodeHandle(), m_name, AttributeType.atMVBool);
        }

        /// <summary>
        /// get multivalued Guid value
        /// </summary>
        public virtual Guid[] GetMVGuid()
        {
            return InternalNodeUtils.GetAttrFixedMV<Guid>(GetNodeHandle(), m_name, AttributeType.atMVUuid);
        }

        /// <summary>
        /// set string value
        /// </summary>
        public virtual void SetValue(string sVal)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, sVal);
        }

        /// <summary>
        /// set 32-bit integer value
        /// </summary>
        public virtual void SetValue(Int32 iVal)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, iVal);
        }

        /// <summary>
        /// set unsigned 32-bit integer value
        /// </summary>
        public virtual void SetValue(UInt32 uVal)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, uVal);
        }

        /// <summary>
        /// set 64-bit integer value
        /// </summary>
        public virtual void SetValue(Int64 lVal)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, lVal);
        }

        /// <summary>
        /// set unsigned 64-bit integer value
        /// </summary>
        public virtual void SetValue(UInt64 ulVal)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, ulVal);
        }

        /// <summary>
        /// set bool value
        /// </summary>
        public virtual void SetValue(bool bVal)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, bVal);
        }

        /// <summary>
        /// set Guid value
        /// </summary>
        public virtual void SetValue(Guid val)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, val);
        }

        /// <summary>
        /// set binary value
        /// </summary>
        public virtual void SetValue(byte[] binary)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, binary);
        }

        /// <summary>
        /// set multivalued string values
        /// </summary>
        public virtual void SetValue(string[] sVals)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, sVals);
        }

        /// <summary>
        /// set multivalued integer values
        /// </summary>
        public virtual void SetValue(Int32[] iVals)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, iVals);
        }

        /// <summary>
        /// set multivalued unsigned integer values
        /// </summary>
        public virtual void SetValue(UInt32[] uVals)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, uVals);
        }

        /// <summary>
        /// set multivalued 64-bit integer values
        /// </summary>
        public virtual void SetValue(Int64[] lVals)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, lVals);
        }

        /// <summary>
        /// set multivalued unsigned 64-bit integer values
        /// </summary>
        public virtual void SetValue(UInt64[] ulVals)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, ulVals);
        }

        /// <summary>
        /// set multivalued bool values
        /// </summary>
        public virtual void SetValue(bool[] bVals)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, bVals);
        }

        /// <summary>
        /// set multivalued Guid values
        /// </summary>
        public virtual void SetValue(Guid[] vals)
        {
            InternalNodeUtils.SetAttrValue(GetNodeHandle(), m_name, vals);
        }
        #endregion

        #region IACNodeAttribute properties
        public virtual bool Empty
        {
            get { return IsEmpty(); }
        }

        public virtual string Name
        {
            get { return GetName(); }
        }

        public virtual bool Modified
        {
            get { return IsModified(); }
            set { SetModified(value); }
        }

        public virtual Ellavan.AuditCore.AttributeType ValueType
        {
            get { return GetValueType(); }
        }

        /// <summary>
        /// True whenever the multi-value flag bit is set in the type, whatever the base type is.
        /// </summary>
        public virtual bool IsMV
        {
            get
            {
                return ((GetValueType() & Ellavan.AuditCore.AttributeType.atFlagMultiValue) != 0);
            }
        }
        #endregion
        #region p/invoke
        /// <summary>
        /// CharSet.Unicode marshals the attribute name as a UTF-16 string for the native library.
        /// </summary>
        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        private static extern int AcnGetModifiedState(ACNodeHandle hNode, string name, out bool bModified);

        [DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
        private static extern int AcnSetModifiedState(ACNodeHandle hNode, string name, bool bModified);
        #endregion

        #region internal
        /// <summary>
        /// The handle is fetched from the owner on every call and never cached, so each call works
        /// on whichever handle the owner holds at that moment.
        /// </summary>
        private ACNodeHandle GetNodeHandle()
        {
            return m_owner.GetHandle();
        }

		#endregion

		#region data members
		private IACNodeInternal m_owner = null;
        private string m_name = null;
        #endregion
    };// ACDataNodeAttribute
}

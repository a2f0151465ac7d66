/*
 * Wraps one node of a native tree held by DataLayer.dll behind the IACNode interface. Every name,
 * type, path, child and attribute operation is a P/Invoke call on m_hNode, and its int status is
 * cast to HRes and then either passed through Hrx or checked with CheckIgnoring(HRes.E_NOT_FOUND).
 * Get* methods send not-found through Hrx, while Check* methods and the defValue overloads turn
 * not-found into null or the default. Each child or parent lookup wraps the returned native handle
 * in a new owning ACNode, so two lookups of the same native node give separate wrappers; IsSame
 * compares them by handle.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Ellavan.AuditCore;
using Ellavan.AuditCore.NodeSerialization;

namespace Ellavan.AuditCore.Internal
{
	internal sealed class ACNode : IACNode, IDisposable, ICloneable, IACNodeInternal
	{
		/// <summary>
		/// P/Invoke declarations for DataLayer.dll. Each returns an int status that callers cast to
		/// HRes or Hrx, strings are marshalled as UTF-16, and UIntPtr carries native sizes, counts
		/// and indexes.
		/// </summary>
		internal static class NativeMethods
		{
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnCreateNode(string strName, string strType, out ACNodeHandle hNode);
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnCloneNode(ACNodeHandle hNode, UIntPtr maxDepth, uint opts, out ACNodeHandle hCloneNode);
			
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetNodeName(ACNodeHandle hNode, NodeNameType dnType, IntPtr strName, ref UIntPtr bufSize);
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetNodeType(ACNodeHandle hNode, IntPtr strType, ref UIntPtr bufSize);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnSetNodeName(ACNodeHandle hNode, NodeNameType dnType, string name);
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnSetNodeType(ACNodeHandle hNode, string name);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetChildCount(ACNodeHandle hNode, out UIntPtr count);
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetParent(ACNodeHandle hNode, out ACNodeHandle hParentNode);
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetChildByName(ACNodeHandle hNode, string name, out ACNodeHandle hChildNode);
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetChildByIndex(ACNodeHandle hNode, UIntPtr index, out ACNodeHandle hChildNode);
	
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnAddChild(ACNodeHandle hNode, ACNodeHandle hChildNode);
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnRemoveChild(ACNodeHandle hNode, ACNodeHandle hChildNode);
			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnRemoveChildByIndex(ACNodeHandle hNode, UIntPtr index);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnDeleteAttribute(ACNodeHandle hNode, string attrName);

			[DllImport("DataLayer.dll", CharSet = CharSet.Unicode)]
			public static extern int AcnGetStringPresentation(ACNodeHandle hNode, bool bRecursive, IntPtr outBuf, ref UIntPtr bufSize);
		}

		/// <summary>
		/// Handle to the native node. Every call in this class goes through it, Dispose disposes
		/// it, and GetHandle exposes it without duplicating it.
		/// </summary>
		private ACNodeHandle m_hNode;

	#region Property-like accessers

		/// <summary>
		/// Backs Children: uint keys resolve through GetChildByIndex and string keys through
		/// GetChildByName, so a missing child takes the Hrx path rather than yielding null.
		/// </summary>
		private DoubleKeyProperty<uint, string, IACNode> m_childGetter; 
		/// <summary>
		/// Backs Attributes, resolving each name through GetAttribute.
		/// </summary>
		private KeyProperty<string, IACNodeAttribute> m_attrGetter;

	#endregion

		/// <summary>
		/// Passes null for both name and type to AcnCreateNode. The new native node is owned by
		/// this wrapper and is not linked to any parent until passed to an AddChild call.
		/// </summary>
		public ACNode()
		{
			InitIndexers();
			_ = (Hrx)NativeMethods.AcnCreateNode(null, null, out m_hNode);
		}

		public ACNode(string name)
		{
			InitIndexers();
			_ = (Hrx)NativeMethods.AcnCreateNode(name, null, out m_hNode);
		}

		public ACNode(string name, string type)
		{
			InitIndexers();
			_ = (Hrx)NativeMethods.AcnCreateNode(name, type, out m_hNode);
		}

		/// <summary>
		/// Wraps an existing native handle. With bTakeOwnership true the handle is kept as is and
		/// Dispose later disposes it, so the caller must not dispose it afterwards. With false it
		/// is duplicated, and the caller's handle stays under the caller's control.
		/// </summary>
		internal ACNode(ACNodeHandle hNode, bool bTakeOwnership)
		{
			InitIndexers();
			// A null handle is turned into E_INVALIDARG through Hrx.
			if (hNode == null)
				_ = (Hrx)HRes.E_INVALIDARG;
			if (bTakeOwnership)
				m_hNode = hNode;
			else
				m_hNode = hNode.Duplicate();
		}

		private void InitIndexers()
		{
			// The lambdas capture this and call the lookup methods on every indexer access, so
			// each result reflects the native tree at that moment, not at construction.
			m_childGetter = new DoubleKeyProperty<uint, string, IACNode>((uint index) => { return GetChildByIndex(index); }, 
						(string childName) => { return GetChildByName(childName); });

			m_attrGetter = new KeyProperty<string, IACNodeAttribute>((string attrName) => { return GetAttribute(attrName); });
		}

		public void Dispose()
		{
			m_hNode.Dispose();
		}

		#region IACNode implementation

		/// <summary>
		/// ICloneable form; it always requests the recursive clone.
		/// </summary>
		public object Clone()
		{
			return CloneNode(true);
		}

		public IACNode CloneNode(bool bRecursive)
		{
			// Maps bRecursive to the native depth limit: true passes int.MaxValue (2147483647) as
			// maxDepth and false passes 0. The options argument is always 0, and the returned
			// handle is owned by the new ACNode.
			UIntPtr maxDepth = new UIntPtr((ulong)(bRecursive ? int.MaxValue : 0));
			ACNodeHandle hCloneNode = null;
			_ = (Hrx)NativeMethods.AcnCloneNode(m_hNode, maxDepth, 0, out hCloneNode);
			return new ACNode(hCloneNode, true);
		}

		public IACNode ShallowCopy()
		{
			// Creates no new native node. The non-owning constructor duplicates m_hNode, so the
			// result is a second wrapper over the same node, holding its own handle to dispose.
			return new ACNode(m_hNode, false);
		}

		public bool IsSame(IACNode other)
		{
			// A null argument or an IACNode that is not an ACNode gives false; otherwise the
			// handles are compared with ACNodeHandle.IsSame, not the wrappers by reference.
			ACNode acOther = other as ACNode;
			return (acOther != null) && m_hNode.IsSame(acOther.m_hNode);
		}

		public string GetName()
		{
			// GetFuncString supplies the buffer and its size, and the lambda only forwards them to
			// the native getter with nntName. GetPath differs only in asking for nntPath.
			return InternalNodeUtils.GetFuncString(
				(IntPtr dstBuf, ref UIntPtr bufSize) => {
					return (HRes)NativeMethods.AcnGetNodeName(m_hNode, NodeNameType.nntName, dstBuf, ref bufSize);
				});
		}

		public string GetPath()
		{
			return InternalNodeUtils.GetFuncString(
				(IntPtr dstBuf, ref UIntPtr bufSize) => {
					return (HRes)NativeMethods.AcnGetNodeName(m_hNode, NodeNameType.nntPath, dstBuf, ref bufSize);
				});
		}

		public string GetNodeType()
		{
			return InternalNodeUtils.GetFuncString(
				(IntPtr dstBuf, ref UIntPtr bufSize) => {
					return (HRes)NativeMethods.AcnGetNodeType(m_hNode, dstBuf, ref bufSize);
				});
		}

		public void SetName(string name)
		{
			_ = (Hrx)NativeMethods.AcnSetNodeName(m_hNode, NodeNameType.nntName, name);
		}

		public void SetType(string type)
		{
			_ = (Hrx)NativeMethods.AcnSetNodeType(m_hNode, type);
		}

		public void SetPath(string path)
		{
			_ = (Hrx)NativeMethods.AcnSetNodeName(m_hNode, NodeNameType.nntPath, path);
		}

		public uint GetChildCount()
		{
			// The native count is pointer-sized and is narrowed to uint with UIntPtr.ToUInt32.
			UIntPtr nCount = UIntPtr.Zero;
			_ = (Hrx)NativeMethods.AcnGetChildCount(m_hNode, out nCount);
			return nCount.ToUInt32();
		}

		public IACNode CheckChildByIndex(uint nIndex)
		{
			// CheckIgnoring tolerates not-found, and the invalid out handle left in that case
			// becomes null; other failure codes get CheckIgnoring's normal handling. Indexes are
			// zero-based, as GetChildrenDict's loop from 0 shows.
			ACNodeHandle hChild = null;
			((HRes)NativeMethods.AcnGetChildByIndex(m_hNode, new UIntPtr(nIndex), out hChild)).CheckIgnoring(HRes.E_NOT_FOUND);
			return (hChild.IsInvalid ? null : new ACNode(hChild, true));
		}

		public IACNode CheckChildByName(string name)
		{
			ACNodeHandle hChild = null;
			((HRes)NativeMethods.AcnGetChildByName(m_hNode, name, out hChild)).CheckIgnoring(HRes.E_NOT_FOUND);
			return (hChild.IsInvalid ? null : new ACNode(hChild, true));
		}

		public IACNode GetChildByIndex(uint nIndex)
		{
			// Unlike CheckChildByIndex, not-found is passed through Hrx rather than becoming null;
			// Children[uint] uses this form.
			ACNodeHandle hChild = null;
			_ = (Hrx)NativeMethods.AcnGetChildByIndex(m_hNode, new UIntPtr(nIndex), out hChild);
			return new ACNode(hChild, true);
		}

		public IACNode GetChildByName(string name)
		{
			ACNodeHandle hChild = null;
			_ = (Hrx)NativeMethods.AcnGetChildByName(m_hNode, name, out hChild);
			return new ACNode(hChild, true);
		}

		public IACNode GetParent()
		{
			// The native call can succeed and still leave the handle invalid, for example for a
			// node with no parent. Here that case becomes E_NOT_FOUND through Hrx, while
			// CheckParent returns null for it.
			ACNodeHandle hParent = null;
			_ = (Hrx)NativeMethods.AcnGetParent(m_hNode, out hParent);
			if (hParent.IsInvalid)
				_ = (Hrx)HRes.E_NOT_FOUND;

			return new ACNode(hParent, true);
		}

		public IACNode CheckParent()
		{
			ACNodeHandle hParent = null;
			_ = (Hrx)NativeMethods.AcnGetParent(m_hNode, out hParent);
			return (hParent.IsInvalid ? null : new ACNode(hParent, true));
		}

		public IACNode AddChild()
		{
			// The child is first created as a separate native node and then linked under this
			// node; the returned wrapper owns the handle created for it.
			ACNode newChild = new ACNode();
			_ = (Hrx)NativeMethods.AcnAddChild(m_hNode, newChild.m_hNode);
			return newChild;
		}

		public IACNode AddChild(string name)
		{
			ACNode newChild = new ACNode(name);
			_ = (Hrx)NativeMethods.AcnAddChild(m_hNode, newChild.m_hNode);
			return newChild;
		}

		public IACNode AddChild(string name, string type)
		{
			ACNode newChild = new ACNode(name, type);
			_ = (Hrx)NativeMethods.AcnAddChild(m_hNode, newChild.m_hNode);
			return newChild;
		}

		public void AddChild(IACNode child)
		{
			// Only ACNode instances can be attached, because the native call needs their handle;
			// any other IACNode type is reported as E_INVALIDARG.
			ACNode acChild = child as ACNode;
			if (acChild == null)
				_ = (Hrx)HRes.E_INVALIDARG;
			_ = (Hrx)NativeMethods.AcnAddChild(m_hNode, acChild.m_hNode);
		}

		public void RemoveChild(IACNode child)
		{
			ACNode acChild = child as ACNode;
			if (acChild == null)
				_ = (Hrx)HRes.E_INVALIDARG;
			_ = (Hrx)NativeMethods.AcnRemoveChild(m_hNode, acChild.m_hNode);
		}

		public void RemoveChildByIndex(uint nIndex)
		{
			_ = (Hrx)NativeMethods.AcnRemoveChildByIndex(m_hNode, new UIntPtr(nIndex));
		}

		public IDictionary<string, IACNode> GetChildrenDict()
		{
			// Walks indexes 0 to count-1 with CheckChildByIndex and stops at the first index that
			// is no longer found. Keys come from each child's Name, read natively per child;
			// Dictionary.Add throws ArgumentException if two children share a name. For example,
			// three children named a, b and c give {a, b, c}.
			uint count = GetChildCount();
			Dictionary<string, IACNode> result = new Dictionary<string, IACNode>((int)count);
			for (uint i = 0; i < count; ++i)
			{
				IACNode child = CheckChildByIndex(i);
				if (child == null)
					break;
				result.Add(child.Name, child);
			}

			return result;
		}

		public bool AttributeExists(string attrName)
		{
			// Only the status from InternalNodeUtils.CheckAttribute counts: E_NOT_FOUND gives
			// false, success gives true, and the type it reports is discarded.
			AttributeType attrType = AttributeType.atEmpty;
			HRes hRes = InternalNodeUtils.CheckAttribute(m_hNode, attrName, out attrType);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return hRes.Succeeded();
		}

		public IACNodeAttribute CheckAttribute(string attrName)
		{
			// The wrapper keeps the attribute type found at lookup time; not-found gives null
			// instead of a wrapper.
			AttributeType attrType = AttributeType.atEmpty;
			HRes hRes = InternalNodeUtils.CheckAttribute(m_hNode, attrName, out attrType);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? null : new ACDataNodeAttribute(this, attrName, attrType));
		}

		public IACNodeAttribute GetAttribute(string attrName)
		{
			// Same lookup as CheckAttribute, except that not-found goes through Hrx; the
			// Attributes indexer and GetAttributesDict both use this method.
			AttributeType attrType = AttributeType.atEmpty;
			_ = (Hrx)InternalNodeUtils.CheckAttribute(m_hNode, attrName, out attrType);
			return new ACDataNodeAttribute(this, attrName, attrType);
		}

		public string GetAttributeString(string attrName)
		{
			return InternalNodeUtils.GetAttrString(m_hNode, attrName);
		}

		/// <summary>
		/// Every defValue overload follows one pattern: E_NOT_FOUND returns defValue, success
		/// returns the value read, and any other failure status is left to CheckIgnoring. The
		/// overloads without defValue call the InternalNodeUtils form that returns the value
		/// directly.
		/// </summary>
		public string GetAttributeString(string attrName, string defValue)
		{
			string result = null;
			HRes hRes = InternalNodeUtils.GetAttrString(m_hNode, attrName, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public int GetAttributeInt32(string attrName)
		{
			return InternalNodeUtils.GetAttrInt32(m_hNode, attrName);
		}

		public int GetAttributeInt32(string attrName, int defValue)
		{
			int result = 0;
			HRes hRes = InternalNodeUtils.GetAttrInt32(m_hNode, attrName, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public uint GetAttributeUInt32(string attrName)
		{
			return InternalNodeUtils.GetAttrUInt32(m_hNode, attrName);
		}

		public uint GetAttributeUInt32(string attrName, uint defValue)
		{
			uint result = 0;
			HRes hRes = InternalNodeUtils.GetAttrUInt32(m_hNode, attrName, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public long GetAttributeInt64(string attrName)
		{
			return InternalNodeUtils.GetAttrInt64(m_hNode, attrName);
		}

		public long GetAttributeInt64(string attrName, long defValue)
		{
			long result = 0;
			HRes hRes = InternalNodeUtils.GetAttrInt64(m_hNode, attrName, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public ulong GetAttributeUInt64(string attrName)
		{
			return InternalNodeUtils.GetAttrUInt64(m_hNode, attrName);
		}

		public ulong GetAttributeUInt64(string attrName, ulong defValue)
		{
			ulong result = 0;
			HRes hRes = InternalNodeUtils.GetAttrUInt64(m_hNode, attrName, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public bool GetAttributeBool(string attrName)
		{
			return InternalNodeUtils.GetAttrBool(m_hNode, attrName);
		}

		public bool GetAttributeBool(string attrName, bool defValue)
		{
			bool result = false;
			HRes hRes = InternalNodeUtils.GetAttrBool(m_hNode, attrName, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public Guid GetAttributeGuid(string attrName)
		{
			return InternalNodeUtils.GetAttrGuid(m_hNode, attrName);
		}

		public Guid GetAttributeGuid(string attrName, Guid defValue)
		{
			// Left unassigned because the out parameter must assign it before it is read.
			Guid result;
			HRes hRes = InternalNodeUtils.GetAttrGuid(m_hNode, attrName, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public byte[] GetAttributeBinary(string attrName)
		{
			// A blob is read as bytes through the fixed-size array reader, using atBlob alone
			// rather than OR-ed with atFlagMultiValue as the array getters below do.
			return InternalNodeUtils.GetAttrFixedMV<byte>(m_hNode, attrName, AttributeType.atBlob);
		}

		public byte[] GetAttributeBinary(string attrName, byte[] defValue)
		{
			byte[] result = null;
			HRes hRes = InternalNodeUtils.GetAttrFixedMV<byte>(m_hNode, attrName, AttributeType.atBlob, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public string[] GetAttributeMVString(string attrName)
		{
			// Multi-value types are formed by OR-ing the element type with atFlagMultiValue;
			// strings use atString16 and a separate reader from the fixed-size element types.
			return InternalNodeUtils.GetAttrMVString(m_hNode, attrName, AttributeType.atString16 | AttributeType.atFlagMultiValue);
		}

		public string[] GetAttributeMVString(string attrName, string[] defValue)
		{
			string[] result = null;
			HRes hRes = InternalNodeUtils.GetAttrMVString(m_hNode, attrName, AttributeType.atString16 | AttributeType.atFlagMultiValue, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public int[] GetAttributeMVInt32(string attrName)
		{
			return InternalNodeUtils.GetAttrFixedMV<int>(m_hNode, attrName, AttributeType.atInt32 | AttributeType.atFlagMultiValue);
		}

		public int[] GetAttributeMVInt32(string attrName, int[] defValue)
		{
			int[] result = null;
			HRes hRes = InternalNodeUtils.GetAttrFixedMV<int>(m_hNode, attrName, AttributeType.atInt32 | AttributeType.atFlagMultiValue, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public uint[] GetAttributeMVUInt32(string attrName)
		{
			return InternalNodeUtils.GetAttrFixedMV<uint>(m_hNode, attrName, AttributeType.atUInt32 | AttributeType.atFlagMultiValue);
		}

		public uint[] GetAttributeMVUInt32(string attrName, uint[] defValue)
		{
			uint[] result = null;
			HRes hRes = InternalNodeUtils.GetAttrFixedMV<uint>(m_hNode, attrName, AttributeType.atUInt32 | AttributeType.atFlagMultiValue, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public long[] GetAttributeMVInt64(string attrName)
		{
			return InternalNodeUtils.GetAttrFixedMV<long>(m_hNode, attrName, AttributeType.atInt64 | AttributeType.atFlagMultiValue);
		}

		public long[] GetAttributeMVInt64(string attrName, long[] defValue)
		{
			long[] result = null;
			HRes hRes = InternalNodeUtils.GetAttrFixedMV<long>(m_hNode, attrName, AttributeType.atInt64 | AttributeType.atFlagMultiValue, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public ulong[] GetAttributeMVUInt64(string attrName)
		{
			return InternalNodeUtils.GetAttrFixedMV<ulong>(m_hNode, attrName, AttributeType.atUInt64 | AttributeType.atFlagMultiValue);
		}

		public ulong[] GetAttributeMVUInt64(string attrName, ulong[] defValue)
		{
			ulong[] result = null;
			HRes hRes = InternalNodeUtils.GetAttrFixedMV<ulong>(m_hNode, attrName, AttributeType.atUInt64 | AttributeType.atFlagMultiValue, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public bool[] GetAttributeMVBool(string attrName)
		{
			return InternalNodeUtils.GetAttrFixedMV<bool>(m_hNode, attrName, AttributeType.atBool | AttributeType.atFlagMultiValue);
		}

		public bool[] GetAttributeMVBool(string attrName, bool[] defValue)
		{
			bool[] result = null;
			HRes hRes = InternalNodeUtils.GetAttrFixedMV<bool>(m_hNode, attrName, AttributeType.atBool | AttributeType.atFlagMultiValue, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public Guid[] GetAttributeMVGuid(string attrName)
		{
			return InternalNodeUtils.GetAttrFixedMV<Guid>(m_hNode, attrName, AttributeType.atUuid | AttributeType.atFlagMultiValue);
		}

		public Guid[] GetAttributeMVGuid(string attrName, Guid[] defValue)
		{
			Guid[] result = null;
			HRes hRes = InternalNodeUtils.GetAttrFixedMV<Guid>(m_hNode, attrName, AttributeType.atUuid | AttributeType.atFlagMultiValue, out result);
			hRes.CheckIgnoring(HRes.E_NOT_FOUND);
			return (!hRes.Succeeded() ? defValue : result);
		}

		public void SetEmptyAttribute(string attrName)
		{
			InternalNodeUtils.SetEmptyAttr(m_hNode, attrName);
		}

		/// <summary>
		/// Each SetAttribute overload forwards to the InternalNodeUtils.SetAttrValue overload
		/// chosen by the static type of the value argument; for example, SetAttribute("n", 5) binds
		/// to the int overload, while 5u binds to uint.
		/// </summary>
		public void SetAttribute(string attrName, string sVal)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, sVal);
		}

		public void SetAttribute(string attrName, int iVal)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, iVal);
		}

		public void SetAttribute(string attrName, uint uVal)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, uVal);
		}

		public void SetAttribute(string attrName, long lVal)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, lVal);
		}

		public void SetAttribute(string attrName, ulong ulVal)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, ulVal);
		}

		public void SetAttribute(string attrName, bool bVal)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, bVal);
		}

		public void SetAttribute(string attrName, System.Guid val)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, val);
		}

		public void SetAttribute(string attrName, byte[] binary)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, binary);
		}

		public void SetAttribute(string attrName, string[] sVals)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, sVals);
		}

		public void SetAttribute(string attrName, int[] iVals)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, iVals);
		}

		public void SetAttribute(string attrName, uint[] uVals)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, uVals);
		}

		public void SetAttribute(string attrName, long[] lVals)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, lVals);
		}

		public void SetAttribute(string attrName, ulong[] ulVals)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, ulVals);
		}

		public void SetAttribute(string attrName, bool[] bVals)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, bVals);
		}

		public void SetAttribute(string attrName, System.Guid[] vals)
		{
			InternalNodeUtils.SetAttrValue(m_hNode, attrName, vals);
		}

		public IACNodeAttribute CreateAttribute(string attrName)
		{
			// Binds the wrapper to this node by name without looking up a type; the value
			// overloads below then set the value through the wrapper's SetValue.
			ACDataNodeAttribute attr = new ACDataNodeAttribute(this, attrName);
			return attr;
		}

		public IACNodeAttribute CreateAttribute(string attrName, string sVal)
		{
			IACNodeAttribute attr = CreateAttribute(attrName);
			attr.SetValue(sVal);
			return attr;
		}

		public IACNodeAttribute CreateAttribute(string attrName, int iVal)
		{
			IACNodeAttribute attr = CreateAttribute(attrName);
			attr.SetValue(iVal);
			return attr;
		}

		public IACNodeAttribute CreateAttribute(string attrName, uint uVal)
		{
			IACNodeAttribute attr = CreateAttribute(attrName);
			attr.SetValue(uVal);
			return attr;
		}

		public IACNodeAttribute CreateAttribute(string attrName, long lVal)
		{
			IACNodeAttribute attr = CreateAttribute(attrName);
			attr.SetValue(lVal);
			return attr;
		}

		public IACNodeAttribute CreateAttribute(string attrName, ulong ulVal)
		{
			IACNodeAttribute attr = CreateAttribute(attrName);
			attr.SetValue(ulVal);
			return attr;
		}

		public IACNodeAttribute CreateAttribute(string attrName, bool bVal)
		{
			IACNodeAttribute attr = CreateAttribute(attrName);
			attr.SetValue(bVal);
			return attr;
		}

		public IDictionary<string, IACNodeAttribute> GetAttributesDict()
		{
			// A null result from GetAttrNames gives an empty dictionary. Otherwise the names
			// arrive as one string separated by '\0'; for example "a\0b" splits into "a" and "b",
			// and each is resolved with GetAttribute, which queries its type again.
			string srcAttrNames = InternalNodeUtils.GetAttrNames(m_hNode);
			if (srcAttrNames == null)
				return new Dictionary<string, IACNodeAttribute>();

			string[] astrAttrNames = srcAttrNames.Split(new char[] { '\0' });
			Dictionary<string, IACNodeAttribute> result = new Dictionary<string, IACNodeAttribute>(astrAttrNames.Length);
			for (int i = 0; i < astrAttrNames.Length; i++)
			{
				IACNodeAttribute attr = GetAttribute(astrAttrNames[i]);
				result.Add(astrAttrNames[i], attr);
			}

			return result;
		}

		public void DeleteAttribute(string attrName)
		{
			_ = (Hrx)NativeMethods.AcnDeleteAttribute(m_hNode, attrName);
		}

		#endregion

		#region IACNodeInternal implementation

		public ACNodeHandle GetHandle()
		{
			// Returns the owned handle without duplicating it, so it stays valid only until this
			// node is disposed.
			return m_hNode;
		}

		#endregion

		public string ToStringPresentation(bool bRecursive)
		{
			return InternalNodeUtils.GetFuncString(
				(IntPtr dstBuf, ref UIntPtr bufSize) => {
					// bRecursive is captured by the lambda and passed to the native formatter on
					// every call that GetFuncString makes.
					return (HRes)NativeMethods.AcnGetStringPresentation(m_hNode, bRecursive, dstBuf, ref bufSize);
				});
		}

		/// <summary>
		/// These properties cache nothing: each get or set makes the native call again, and
		/// ChildrenDict and AttributesDict build a new dictionary on every read.
		/// </summary>
		public string Name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		public string NodeType
		{
			get { return GetNodeType(); }
			set { SetType(value); }
		}

		public string Path
		{
			get { return GetPath(); }
			set { SetPath(value); }
		}

		public uint ChildCount
		{
			get { return GetChildCount(); }
		}

		public IDoubleKeyProperty<uint, string, IACNode> Children
		{
			get { return m_childGetter; }
		}

		public IKeyProperty<string, IACNodeAttribute> Attributes
		{
			get { return m_attrGetter; }
		}

		public IDictionary<string, IACNode> ChildrenDict
		{
			get { return GetChildrenDict(); }
		}

		public IDictionary<string, IACNodeAttribute> AttributesDict
		{
			get { return GetAttributesDict(); }
		}
	}
}

/*
 * Converts object graphs to and from a tree of nodes through reflection, with all node access
 * going through an INodeTranslator. Reading starts at TryReadDirectObject and writing at
 * WriteToSubTree. Both clear a shared path stack under a lock and then recurse through fields and
 * properties. Each type is classed as simple, enum, list or array, or compound object. Simple
 * values and enums become primitive entries and compound objects become container nodes.
 * Collection items are keyed by counting integers, fresh GUIDs or an id member, as the member's
 * TranslateMember attribute selects.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
namespace SCMLib.ConfServer.TreeTranslator
{
	/// <summary>
	/// TNodeType is whatever handle the translator uses for a node; this class never inspects it
	/// except to dispose it when it implements IDisposable.
	/// </summary>
	internal class TreeTranslator<TNodeType>
	{
		/// <summary>
		/// Every read and write of node content passes through this translator; this class only
		/// decides names, types and recursion.
		/// </summary>
		private readonly INodeTranslator<TNodeType> m_Translator;

		/// <summary>
		/// With MarkedFieldsOnly only members carrying TranslateMember are translated; AllFields
		/// also takes unmarked ones. The constructor replaces this initial value.
		/// </summary>
		private readonly MemberFiltering m_MemberFiltering = MemberFiltering.MarkedFieldsOnly;
		/// <summary>
		/// Public and non-public instance members are both translated; static members are never
		/// picked up.
		/// </summary>
		private readonly BindingFlags bf = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;
		// A cache of the translated members of each type. This saves the reading
		// from being a heavy cost:
		private readonly Dictionary<Type, List<IFieldAccessor>> fieldCache = new Dictionary<Type, List<IFieldAccessor>>();
		/// <summary>
		/// Holds the member names from the root down to the entry being processed; it is pushed on
		/// entry to each named read or write and popped in finally. It also serves as the lock that
		/// serializes the two public entry points.
		/// </summary>
		private readonly Stack<string> m_PathInfo = new Stack<string>();

		/// <summary>
		/// The translateAll parameter carries a MemberFiltering value and fixes which members the
		/// shared cache holds for this instance.
		/// </summary>
		internal TreeTranslator(INodeTranslator<TNodeType> translator, MemberFiltering translateAll)
		{
			m_Translator = translator;
			m_MemberFiltering = translateAll;
		}

		/// <summary>
		/// Reads the root object's members directly from aNode rather than from a named child. A
		/// simple or enum TStoredType throws InvalidOperationException.
		/// </summary>
		public bool TryReadDirectObject<TStoredType>(TNodeType aNode, out TStoredType aObject)
		{
			lock (m_PathInfo)
			{
                // Discards any path left behind by an earlier call that failed.
                m_PathInfo.Clear();
				object tempObject;
                if (TryReadObject(typeof(TStoredType), aNode, TranslateMember.CollectionsStoreMode.IntegerId,
                                  out tempObject))
				{
					aObject = (TStoredType)tempObject;
					return true;
				}
				aObject = default(TStoredType);
				return false;
			}
		}

		/// <summary>
		/// Writes aObject as a child of aNode named aName. aObject must be non-null because its
		/// runtime type selects the members written.
		/// </summary>
		public void WriteToSubTree(object aObject, TNodeType aNode, string aName)
		{
			lock (m_PathInfo)
			{
                m_PathInfo.Clear();
				CreateSubTree(aObject.GetType(), aName, TranslateMember.CollectionsStoreMode.IntegerId, null, aObject, aNode);
			}
		}

		// Converts each item of the collection to the given type:
		private static IEnumerable IterateIfNeeded(IEnumerable aIter, Type aType)
		{
			foreach (object obj in aIter)
				yield return Convert.ChangeType(obj, aType);
		}

		/// <summary>
		/// With no attribute this reports false and still sets IntegerId, which is also the default
		/// that the callers fall back to.
		/// </summary>
		private bool GetCollectionMemberStorageMode(IFieldAccessor aField,
                                                    out TranslateMember.CollectionsStoreMode aStrategy)
		{
			TranslateMember aFieldAttribute = aField.GetTranslateAttribute();
			if (aFieldAttribute != null)
			{
				aStrategy = aFieldAttribute.CollectionsStMode;
				return true;
			}

			aStrategy = TranslateMember.CollectionsStoreMode.IntegerId;
			return false;
		}

		/// <summary>
		/// The id member name is only used for GuidId and ItemFileld collections, either to fill or
		/// to read the item's key.
		/// </summary>
		private bool GetItemIdFieldName(IFieldAccessor aField, out string aItemIdField)
		{
			TranslateMember aFieldAttribute = aField.GetTranslateAttribute();
			if (aFieldAttribute != null)
			{
				aItemIdField = aFieldAttribute.ItemIdField;
				return true;
			}

			aItemIdField = null;
			return false;
		}

		/// <summary>
		/// Resolves a subtype for polymorphic reading. It scans the IncludeType attributes on the
		/// declared type, including inherited ones, for a type whose TypeAttribute name equals the
		/// name the node reports. If nothing matches, the declared type is returned.
		/// </summary>
		private Type GetTypeByName(Type aRootType, string aTypeName)
		{
			foreach (IncludeType include in aRootType.GetCustomAttributes(typeof(IncludeType), true))
			{
				foreach (TypeAttribute attr in include.Type.GetCustomAttributes(typeof(TypeAttribute), true))
				{
					if (attr.Name == aTypeName)
						return include.Type;
				}
			}
			return aRootType;
		}

		/// <summary>
		/// Unmarked members default to Preserve, so a member whose entry is missing keeps the value
		/// its constructor gave it.
		/// </summary>
		private TranslateMember.OnMissingRead GetOnMissingReadState(IFieldAccessor aField)
		{
			TranslateMember aSimpleField = aField.GetTranslateAttribute();
			if (aSimpleField == null)
				return TranslateMember.OnMissingRead.Preserve;
			return aSimpleField.MissingRead;
		}

		// This function check if we can translate the field in the specified mode.
		private bool CreateMemberName(IFieldAccessor aField, bool aToWrite, out string aName)
		{
			TranslateMember aSimpleField = aField.GetTranslateAttribute();
			aName = aField.Name;

			if (aSimpleField == null)
			{
				if (m_MemberFiltering == MemberFiltering.AllFields)
				{
					aName = aField.Name;
				}
				else
				{
					aName = null;
					return false;
				}
			}
			else
			{
				if (aSimpleField.TranslateName != null)
					aName = aSimpleField.TranslateName;

				if (aSimpleField.ReadOnly && aToWrite)
					return false;
			}
			return true;
		}

		/// <summary>
		/// Fields come before properties, and that order fixes the order members are read and
		/// written. The cached list is returned itself, so callers must only enumerate it.
		/// </summary>
		private IEnumerable<IFieldAccessor> GetTranslateMembers(Type aType)
		{
			List<IFieldAccessor> results;
			lock (fieldCache)
			{
				if (fieldCache.TryGetValue(aType, out results))
					return results;

				results = new List<IFieldAccessor>();
                results.AddRange((from f in aType.GetFields(bf) select new FieldAccessor(f)).Where(FilterMember));
                results.AddRange((from p in aType.GetProperties(bf) select new PropertyAccessor(p)).Where(FilterMember));
                fieldCache[aType] = results;
			}
			return results;
		}

		/// <summary>
		/// Matches on the CLR member name, not on TranslateName, and returns null when no
		/// translated member has that name.
		/// </summary>
		private IFieldAccessor GetTranslateMemberByName(Type aType, string aName)
		{
			IFieldAccessor mfieldInfo = null;

			foreach (IFieldAccessor field in GetTranslateMembers(aType))
			{
				if (field.Name != aName)
					continue;
				mfieldInfo = field;
				break;
			}
			return mfieldInfo;
		}

		/// <summary>
		/// A Stack enumerates newest first, so it is reversed to get a root-first path. For
		/// example, pushes of "Config", "Items" and "0" give Config\Items\0.
		/// </summary>
		private string GetCurrentPath()
		{
			var sortingStack = new List<string>(m_PathInfo);
			sortingStack.Reverse();
			return string.Join(@"\", sortingStack.ToArray());
		}

		// Checks, if type is a generic enumerable, and returns type of its element:
		private bool IsList(Type aType, out Type aElementType)
		{
			aElementType = null;
			if (aType.IsInterface && aType.FullName == @"System.Collections.Generic.IEnumerable`1")
			{
				aElementType = aType.GetGenericArguments()[0];
				return true;
			}

			Type tt = aType.GetInterface(@"System.Collections.Generic.IEnumerable`1");
			if (tt == null)
				return false;

			if (tt.IsGenericType)
			{
				aElementType = tt.GetGenericArguments()[0];
				return true;
			}

			return false;
		}

        // Reads child field
		private bool TryReadField(IFieldAccessor aField, TNodeType aNode, out object aObject)
		{
            aObject = null;
			string memberName;
            if (!CreateMemberName(aField, false, out memberName))
                return false;

			TranslateMember.CollectionsStoreMode strategy;
			if (!GetCollectionMemberStorageMode(aField, out strategy))
                strategy = TranslateMember.CollectionsStoreMode.IntegerId;

		    string itemIdField;
			if (!GetItemIdFieldName(aField, out itemIdField))
			    itemIdField = null;

			return TryReadObject(aField.FieldType, memberName, aNode, strategy, itemIdField, out aObject);
		}

		// Entry point to read object of type TStoredType from the node.
		private bool TryReadObject(Type aStoredType, TNodeType aNode, TranslateMember.CollectionsStoreMode aContainerMode,
								   out object aObject)
		{
			if (IsSimpleOrEnum(aStoredType))
				throw new InvalidOperationException();

			aObject = null;

			Type itemType;
			if (IsEnumerable(aStoredType, out itemType))
			{
				if (aContainerMode == TranslateMember.CollectionsStoreMode.Multivalue)
					throw new InvalidOperationException();

				if (IsList(aStoredType, out itemType))
				{
					aObject = CreateList(aStoredType, itemType, aContainerMode, null, aNode);
					return true;
				}

				if (IsArray(aStoredType, out itemType))
				{
					aObject = CreateArray(itemType, aContainerMode, null, aNode);
					return true;
				}
			}
			else
			{
				// Activator.CreateInstance needs a parameterless constructor on the stored type.
				aObject = Activator.CreateInstance(aStoredType);
				foreach (IFieldAccessor subfield in GetTranslateMembers(aStoredType))
				{
					object childObject;
					// If the read failed and the member is not marked Preserve, childObject is
					// still null, so the member is reset instead of keeping its constructed value.
					if (TryReadField(subfield, aNode, out childObject) ||
						GetOnMissingReadState(subfield) != TranslateMember.OnMissingRead.Preserve)
						subfield.SetValue(aObject, childObject);
				}
				return true;
			}
			return false;
		}

		/// <summary>
		/// The main recursive read for one named entry under aNode. It returns false when the
		/// translator finds no entry of that name, and throws on unsupported shapes.
		/// </summary>
		private bool TryReadObject(Type aStoredType, string aObjectName, TNodeType aNode,
								   TranslateMember.CollectionsStoreMode aContainerMode, string aOwnerItemId, out object aValue)
		{
			aValue = null;

			TNodeType subNode;
			subNode = default(TNodeType);
			try
			{
				// The push sits inside try so the finally block pops it even when the translator
				// throws.
				m_PathInfo.Push(aObjectName);
				if (IsSimpleType(aStoredType))
				{
					return m_Translator.TryReadPrimitive(aStoredType, aObjectName, aNode,
                                                         out aValue);
				}
				
				if (aStoredType.IsEnum)
				{
					// Enums are read through their underlying integer type.
					return m_Translator.TryReadPrimitive(System.Enum.GetUnderlyingType(aStoredType), aObjectName, aNode,
                                                         out aValue);
				}

				Type itemType;
				if (IsEnumerable(aStoredType, out itemType))	//array or list
				{
					// Multivalue stores the whole collection in one entry of primitive values, so
					// only simple item types are allowed here; enum items are rejected.
					if (aContainerMode == TranslateMember.CollectionsStoreMode.Multivalue)
					{
						if (!IsSimpleType(itemType))
							throw new InvalidOperationException();

						IEnumerable childSubnode;
						if (m_Translator.TryReadMultiPrimitive(itemType, aObjectName, aNode, out childSubnode))
						{
							if (IsArray(aStoredType, out itemType))
							{
								aValue = CreateArrayFromSimple(itemType, childSubnode);
								return true;
							}
							if (IsList(aStoredType, out itemType))
							{
								aValue = CreateListFromSimple(aStoredType, childSubnode);
								return true;
							}
						}
					}
					else
					{
						// Other modes keep the items inside a child container named aObjectName,
						// with one entry per item.
						if (m_Translator.TryReadContainer(aObjectName, aNode, out subNode))
						{
							if (IsList(aStoredType, out itemType))
							{
								aValue = CreateList(aStoredType, itemType, aContainerMode, aOwnerItemId, subNode);
								return true;
							}
							if (IsArray(aStoredType, out itemType))
							{
								aValue = CreateArray(itemType, aContainerMode, aOwnerItemId, subNode);
								return true;
							}
						}
					}
				}
				else
				{
					if (m_Translator.TryReadContainer(aObjectName, aNode, out subNode))
					{
						// The type name reported by the container picks a subtype through
						// IncludeType before the instance is created.
						Type objType = GetTypeByName(aStoredType, m_Translator.GetNodeType(subNode));
						aValue = Activator.CreateInstance(objType);
						foreach (IFieldAccessor subField in GetTranslateMembers(objType))
						{
							object childValue;
							if (TryReadField(subField, subNode, out childValue) ||
								(GetOnMissingReadState(subField) != TranslateMember.OnMissingRead.Preserve))
							{
                                subField.SetValue(aValue, childValue);
							}
						}
						return true;
					}
				}
				return false;
			}
			catch (Exception e)
			{
				Ellavan.ConfigServer.TreeTranslator.TreeNodeTranslateException translatorException =
					new Ellavan.ConfigServer.TreeTranslator.TreeNodeTranslateException(GetCurrentPath(), Ellavan.ConfigServer.TreeTranslator.TreeNodeTranslateException.Operation.Read, e);

				throw translatorException;
			}
			finally
			{
				// Pops the name pushed at entry to this call; the count check keeps Pop from
				// throwing on an empty stack.
				if (m_PathInfo.Count > 0)
					m_PathInfo.Pop();
				// Only a container opened by this call is disposed. Lazy collection reads have
				// already been enumerated by CreateList or CreateArray by this point.
				var disposable = subNode as IDisposable;
				if (disposable != null)
					disposable.Dispose();
			}
		}

		// Converts a list of simple values to the array of corresponding type:
		private Array CreateArrayFromSimple(Type aElementType, IEnumerable valuelist)
		{
			object obj = null;
			ArrayList list = new ArrayList();
			foreach (object o in valuelist)
			{
				obj = o;
				list.Add(obj);
			}
			Array newArray = Array.CreateInstance(aElementType, list.Count);
			for (int i = 0; i < list.Count; i++)
			{
				newArray.SetValue(list[i], i);
			}
			return newArray;
		}

		/// <summary>
		/// The list type needs a parameterless constructor and a public method named Add. If the
		/// type has several public Add overloads, GetMethod throws AmbiguousMatchException.
		/// </summary>
		private object CreateListFromSimple(Type aListType, IEnumerable aSubnode)
		{
			// Create a list of an appropriate type, and fill it with the given values through Add member:
			object list2 = Activator.CreateInstance(aListType);
			MethodInfo addMethod = aListType.GetMethod(@"Add");
			foreach (object obj in aSubnode)
			{
				addMethod.Invoke(list2, new object[] { obj });
			}
			return list2;
		}

		/// <summary>
		/// Here aStoredType is the element type, not the array type.
		/// </summary>
		private Array CreateArray(Type aStoredType, TranslateMember.CollectionsStoreMode aStrategy, string aSelfId, TNodeType aNode)
		{
			return CreateArrayFromSimple(aStoredType, TryReadCollection(aStoredType, aStrategy, aSelfId, aNode));
		}

		private object CreateList(Type aListType, Type aContainedType, TranslateMember.CollectionsStoreMode aStorageMode, string aSelfId, TNodeType aNode)
		{
			return CreateListFromSimple(aListType, TryReadCollection(aContainedType, aStorageMode, aSelfId, aNode));
		}

		// Reads the items of a collection from the child nodes:
		private IEnumerable TryReadCollection(Type aType, TranslateMember.CollectionsStoreMode aCollectionType, string aSelfId, TNodeType aNode)
		{
			object itemValue;
			// Items are keyed "0", "1" and so on and read until the first missing key. For
			// example, keys 0, 1 and 3 yield two items and never reach 3.
			if (aCollectionType == TranslateMember.CollectionsStoreMode.IntegerId)
			{
				IEnumerator<string> ids = GetAllIntegers().GetEnumerator();
				while (true)
				{
					// The result of MoveNext can be ignored because GetAllIntegers never ends.
					ids.MoveNext();
					string id = ids.Current;
					if (IsSimpleType(aType))
					{
						if (!m_Translator.TryReadPrimitive(aType, id, aNode, out itemValue))
							yield break;
						yield return itemValue;
					}
					else if (aType.IsEnum)
					{
						if (!m_Translator.TryReadPrimitive(System.Enum.GetUnderlyingType(aType), id, aNode, out itemValue))
							yield break;
						// The underlying number read from the node is turned back into the enum
						// type.
						yield return System.Enum.ToObject(aType, itemValue);
					}
					else if (TryReadObject(aType, id, aNode, TranslateMember.CollectionsStoreMode.IntegerId, null, out itemValue))
					{
						yield return itemValue;
					}
					else
					{
						yield break;
					}
				}
			}
			else if (aCollectionType == TranslateMember.CollectionsStoreMode.GuidId)
			{
				// Only names that parse as GUIDs count as items; any other names are skipped.
				// Simple items are stored as attributes and compound items as child nodes. Item
				// order follows the order the translator returns names.
				if (IsSimpleOrEnum(aType))
				{
					foreach (string name in m_Translator.GetAttributeNames(aNode))
					{
						Guid guid;
						if (!Guid.TryParse(name, out guid))
							continue;

						if (IsSimpleType(aType) && m_Translator.TryReadPrimitive(aType, name, aNode, out itemValue))
							yield return itemValue;
						else if (aType.IsEnum && m_Translator.TryReadPrimitive(System.Enum.GetUnderlyingType(aType), name, aNode, out itemValue))
							yield return System.Enum.ToObject(aType, itemValue);
					}
				}
				else
				{
					foreach (string name in m_Translator.GetChildrenNames(aNode))
					{
						Guid guid;
						if (!Guid.TryParse(name, out guid))
							continue;

						if (TryReadObject(aType, name, aNode, TranslateMember.CollectionsStoreMode.IntegerId, null, out itemValue))
						{
							// When an id member is configured, the item's GUID key is copied into
							// that member of the item.
							SetOwnerIdMember(aType, itemValue, aSelfId, name);
							yield return itemValue;
						}
					}
				}
			}
			else if (aCollectionType == TranslateMember.CollectionsStoreMode.ItemFileld)
			{
				if (IsSimpleOrEnum(aType))
					throw new ArgumentOutOfRangeException(@"aType", aType, aCollectionType.ToString());

				foreach (string name in m_Translator.GetChildrenNames(aNode))
				{
					if (TryReadObject(aType, name, aNode, TranslateMember.CollectionsStoreMode.IntegerId, null, out itemValue))
					{
						SetOwnerIdMember(aType, itemValue, aSelfId, name);
						yield return itemValue;
					}
				}
			}
		}

		private void CreateSubTreeSimpleMember(Type aMemberType, string aMemberName, object aValue, TNodeType aNode)
		{
			m_Translator.WritePrimitive(aMemberType, aMemberName, aValue, aNode);
		}

		/// <summary>
		/// Applies the same marked-or-AllFields rule as CreateMemberName when the member cache is
		/// filled; one overload is needed for each accessor type.
		/// </summary>
		private bool FilterMember(FieldAccessor aMember)
            => m_MemberFiltering == MemberFiltering.AllFields || aMember.GetTranslateAttribute() != null;
	    private bool FilterMember(PropertyAccessor aMember)
            => m_MemberFiltering == MemberFiltering.AllFields || aMember.GetTranslateAttribute() != null;

	    // Writes child field:
	    private void CreateSubTree(IFieldAccessor aField, object aParent, TNodeType aNode)
		{
			string memberName;
			if (!CreateMemberName(aField, true, out memberName))
				return;
		    TranslateMember.CollectionsStoreMode fieldStrategy;
		    if (!GetCollectionMemberStorageMode(aField, out fieldStrategy))
		        fieldStrategy = TranslateMember.CollectionsStoreMode.IntegerId;
		    string itemIdField;
		    if (!GetItemIdFieldName(aField, out itemIdField))
		        itemIdField = null;
			CreateSubTree(aField.FieldType, memberName, fieldStrategy, itemIdField, aParent, aNode);
		}

		/// <summary>
		/// Writes one named entry under aNode. aType is the declared type, so the runtime type of
		/// aObject may be any assignable subtype; a null aObject passes this check.
		/// </summary>
		private void CreateSubTree(Type aType, string aName, TranslateMember.CollectionsStoreMode aCollectionType, string aItemIdMember,
                                   object aObject, TNodeType aNode)
		{
			if ((aObject != null) && (!aType.IsAssignableFrom(aObject.GetType())))
				throw new ArgumentException(aObject.GetType().ToString());

			TNodeType subNode;
			subNode = default(TNodeType);
			try
			{
				m_PathInfo.Push(aName);

				if (IsSimpleType(aType))
				{
					// Simple values are passed to the translator even when null; handling of null
					// is left to it.
					CreateSubTreeSimpleMember(aType, aName, aObject, aNode);
				}
				else if (aType.IsEnum)
				{
					Type underlyingType = System.Enum.GetUnderlyingType(aType);
					// Enums are written as their underlying number. For example, an enum value of
					// 2 backed by byte is written as byte 2.
					CreateSubTreeSimpleMember(underlyingType, aName, Convert.ChangeType(aObject, underlyingType), aNode);
				}
				else
				{
					Type itemType;
					if (IsEnumerable(aType, out itemType))
					{
						// The whole collection goes into one primitive entry. Enum items are
						// converted lazily through IterateIfNeeded.
						if (aCollectionType == TranslateMember.CollectionsStoreMode.Multivalue)/*simple collections case*/
						{
							if (IsSimpleType(itemType))
								m_Translator.WriteMultiPrimitive(itemType, aName, (IEnumerable)aObject, aNode);
							else if (itemType.IsEnum)
							{
								Type underlyingType = System.Enum.GetUnderlyingType(itemType);
								m_Translator.WriteMultiPrimitive(underlyingType, aName, IterateIfNeeded((IEnumerable)aObject, underlyingType), aNode);
							}
							else
								throw new InvalidOperationException();
						}
						else /*compound collections*/
						{
							// Collections ask the translator for OverwriteExisting while compound
							// objects ask for UseExisting; what each mode does is up to the
							// translator.
							subNode = m_Translator.WriteContainer(aName, aNode, WriteMode.OverwriteExisting);
							CreateSubTreeCollectionMember(aType, itemType, subNode, aCollectionType, aItemIdMember, aObject);
						}
					}
					else
					{
						// A null compound object writes nothing, not even an empty container.
						if (aObject == null)
							return;
						subNode = m_Translator.WriteContainer(aName, aNode, WriteMode.UseExisting);
						// Members come from the runtime type, so members declared only on a
						// subtype are also written.
						foreach (IFieldAccessor subfield in GetTranslateMembers(aObject.GetType()))
						{
							CreateSubTree(subfield, subfield.GetValue(aObject), subNode);
						}
					}
				}
			}
			catch (Exception e)
			{
				Ellavan.ConfigServer.TreeTranslator.TreeNodeTranslateException translatorException = new Ellavan.ConfigServer.TreeTranslator.TreeNodeTranslateException(GetCurrentPath(), Ellavan.ConfigServer.TreeTranslator.TreeNodeTranslateException.Operation.Write, e);
				throw translatorException;
			}
			finally
			{
				if (m_PathInfo.Count > 0)
					m_PathInfo.Pop();
				if (subNode is IDisposable)
					((IDisposable)subNode).Dispose();
			}
		}

		// Checks, if type t is an array, and returns type of its element:
		private bool IsArray(Type t, out Type result)
		{
			result = null;
			if (!t.IsArray || t.GetArrayRank() != 1)
				return false;
			result = t.GetElementType();
			return true;
		}

		// Checks, if type t is a list or an array, and returns type of its element:
		private bool IsEnumerable(Type t, out Type result)
		{
			return IsList(t, out result) || IsArray(t, out result);
		}

		// Iterates all the integers up from 0.
		// Is used for enumerating members from an unordered collection.
		private IEnumerable<string> GetAllIntegers()
		{
			// The invariant culture with "D" gives plain digits such as "0", "1" and "10". The
			// sequence is endless, so a consumer must stop on its own condition.
			for (int i = 0; ; i++)
				yield return i.ToString(@"D", CultureInfo.InvariantCulture);
		}

		// Generates new guids endlessly.
		// Is used for enumerating members from an unordered collection
		private IEnumerable<string> GetAllGuids()
		{
			// The "D" format gives hyphenated 36-character GUIDs. The keys are new on each write,
			// so the same item gets a different key every time it is written.
			while (true)
				yield return Guid.NewGuid().ToString(@"D");
		}

		// Stores the item id into the member named aSelfId:
		private void SetOwnerIdMember(Type aType, object aChildSubnode, string aSelfId, string aId)
		{
			if (aSelfId == null || aChildSubnode == null)
				return;
			IFieldAccessor mTarget = GetTranslateMemberByName(aType, aSelfId);
			if (mTarget == null)
				return;

			mTarget.SetValue(aChildSubnode, aId);
		}

		// Reads the item id from the member named aSelfId:
		private string CreateOwnerIdMember(Type aType, object aChildSubnode, string aSelfId)
		{
			if (aSelfId == null)
				throw new ArgumentNullException(@"aSelfId");
			if (aChildSubnode == null)
				throw new ArgumentNullException(@"aChildSubnode");
			IFieldAccessor mTarget = GetTranslateMemberByName(aType, aSelfId);
			if (mTarget == null)
				throw new ArgumentException();

			return (string)mTarget.GetValue(aChildSubnode);
		}

		private bool IsSimpleOrEnum(Type aType)
        => IsSimpleType(aType) || aType.IsEnum;

	    /// <summary>
	    /// Primitive covers bool, char and the built-in numeric types except decimal. decimal, Guid
	    /// and TimeSpan are not primitive, so they take the compound-object path.
	    /// </summary>
	    private bool IsSimpleType(Type aType)
        => aType.IsPrimitive || aType == typeof(string) || aType == typeof(DateTime);

		// Converts a collection of compound members to XML subtree:
		private void CreateSubTreeCollectionMember(Type aCollectionType, Type aMemberType, TNodeType ap_Subnode,
                                                   TranslateMember.CollectionsStoreMode aCollectionFilling, string aMemberIdName,
                                                   object aCollectionInstance)
		{
			if (aCollectionFilling == TranslateMember.CollectionsStoreMode.Multivalue)
				throw new InvalidOperationException();

			if (aCollectionFilling == TranslateMember.CollectionsStoreMode.IntegerId)
				using (IEnumerator<string> ids = GetAllIntegers().GetEnumerator())
					Createcollection(ids, aCollectionType, aMemberType, ap_Subnode, aCollectionFilling, aMemberIdName, aCollectionInstance);
			else if (aCollectionFilling == TranslateMember.CollectionsStoreMode.GuidId)
				using (IEnumerator<string> ids = GetAllGuids().GetEnumerator())
					Createcollection(ids, aCollectionType, aMemberType, ap_Subnode, aCollectionFilling, aMemberIdName, aCollectionInstance);
			else if (aCollectionFilling != TranslateMember.CollectionsStoreMode.ItemFileld)
				throw new ArgumentOutOfRangeException(@"aCollectionFilling", aCollectionFilling.ToString());
			else
				Createcollection(null, aCollectionType, aMemberType, ap_Subnode, aCollectionFilling, aMemberIdName, aCollectionInstance);
		}

		/// <summary>
		/// Writes one entry per item in the collection's own enumeration order. For example, with
		/// IntegerId, three items are written under "0", "1" and "2".
		/// </summary>
		private void Createcollection(IEnumerator<string> aKeys, Type aCollectionType, Type aMemberType, TNodeType ap_Subnode,
                                      TranslateMember.CollectionsStoreMode aCollectionFilling, string aMemberIdName,
                                      object aCollectionInstance)
		{
			foreach (object obj in (IEnumerable)aCollectionInstance)
			{
				// aKeys is null for ItemFileld, so the key source is advanced only in the other
				// modes, once per item before the item is written.
				if (aCollectionFilling != TranslateMember.CollectionsStoreMode.ItemFileld)
					aKeys.MoveNext();

				if (IsSimpleType(aCollectionType))
				{
					if (aCollectionFilling == TranslateMember.CollectionsStoreMode.ItemFileld)
						throw new ArgumentOutOfRangeException(@"aMemberType", (object)aCollectionType, aCollectionFilling.ToString());
					CreateSubTreeSimpleMember(aMemberType, aKeys.Current, obj, ap_Subnode);
				}
				else if (aCollectionType.IsEnum)
				{
					if (aCollectionFilling == TranslateMember.CollectionsStoreMode.ItemFileld)
						throw new ArgumentOutOfRangeException(@"aMemberType", (object)aCollectionType, aCollectionFilling.ToString());
					Type underlyingType = System.Enum.GetUnderlyingType(aMemberType);
					CreateSubTreeSimpleMember(underlyingType, aKeys.Current, Convert.ChangeType(obj, underlyingType), ap_Subnode);
				}
				else
				{
					// Compound items become nodes named by their key. The key is read from the
					// item's id member in ItemFileld mode, and otherwise comes from the key
					// sequence. Collections nested inside an item use IntegerId.
					string xid = (aCollectionFilling == TranslateMember.CollectionsStoreMode.ItemFileld)
									 ? CreateOwnerIdMember(aMemberType, obj, aMemberIdName)
									 : aKeys.Current;
					CreateSubTree(aMemberType, xid, TranslateMember.CollectionsStoreMode.IntegerId, null, obj, ap_Subnode);
				}
			}
		}
	}
}

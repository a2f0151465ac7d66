/*
 * Writes configuration-report objects through a wrapped BulkDataManager2, but turns Windows-server
 * group-member rows into properties attached to their owning group rather than separate objects.
 * Write sends every other object straight to the wrapped manager. For group and global-member
 * types it also records the returned database id in one of two caches keyed by SID and computer
 * name. A group-member row is parsed for its parent and child references, the parent's id is found
 * in the group cache, a placeholder object may be written for the child, and a group-in or
 * group-in-group property is written to the parent. The caches live only as long as the wrapper,
 * so a group must be written through the same instance before any member row that names it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

using SCMLib.StateInTime.StateInTimeUpload;

namespace SCMLib.StaticReports.DataBase
{
    class BulkDataManager2Wrapper : IBulkDataManager
    {
        #region private members
        /// <summary>
        /// Wrapped manager that performs every database write; this wrapper owns it and disposes
        /// it.
        /// </summary>
        private readonly BulkDataManager2 _bulk;

        /// <summary>
        /// Database ids of written objects whose type is in GroupTypes. Used to resolve a member
        /// row's parent group and to tell whether a child is itself a group.
        /// </summary>
        private readonly ObjectIdCache<CacheKey> _groupCache;
        /// <summary>
        /// Ids of written objects whose type is in GroupInGroupTypes, checked before a placeholder
        /// child object is written.
        /// </summary>
        private readonly ObjectIdCache<CacheKey> _groupInGroupCache;

        /// <summary>
        /// Object types whose ids go into _groupCache; Contains compares these strings ordinally
        /// and case-sensitively.
        /// </summary>
        static readonly string[] GroupTypes =
        {
            Constants.ObjectAndPropertyTypes.WinserverGroup,
            Constants.ObjectAndPropertyTypes.WinserverLocalGroup,
        };

        /// <summary>
        /// Object types whose ids go into _groupInGroupCache.
        /// </summary>
        static readonly string[] GroupInGroupTypes =
        {
            Constants.ObjectAndPropertyTypes.WinserverGlobalMember,
        };
        #endregion

        public BulkDataManager2Wrapper(BulkDataManager2 bulk)
        {
            // Rejects null here so a missing manager fails at construction rather than on the
            // first write.
            if (bulk == null)
                throw new ArgumentNullException("bulk");

            _bulk = bulk;

            _groupCache = new ObjectIdCache<CacheKey>();
            _groupInGroupCache = new ObjectIdCache<CacheKey>();
        }

        #region IBulkDataManager Members
        public int Write(IConfRepObjectValue2 objectValue)
        {
            // Passes -1 as the parent id, the same value this class uses when writing placeholder
            // children.
            return Write(objectValue, -1);
        }

        public int Write(IConfRepObjectValue2 objectValue, int parentId)
        {
            int objectId;

            // Member rows are consumed here and never reach WriteInternal; the returned id is then
            // the parent group's id, not a new row's, and parentId is ignored.
            if (GroupMemberPropertyWrite(objectValue, out objectId))
            {   // group<->member relation
                return objectId;
            }

            // Any other object is written as-is and may be added to a cache.
            return WriteInternal(objectValue, parentId);
        }

        public void Dispose()
        {
            // Only the wrapped manager is disposed; the caches are left to the garbage collector.
            _bulk.Dispose();
        }
        #endregion

        /// <summary>
        /// Returns false, with objectId at -1, only when the row is not a group-member type;
        /// malformed member rows and unknown parent groups throw instead.
        /// </summary>
        private bool GroupMemberPropertyWrite(IConfRepObjectValue2 objectValue, out int objectId)
        {
            objectId = -1;

            HierarchicalReferenceInfo parent;
            HierarchicalReferenceInfo child;

            if (!TryGetHierarchicalReferenceInfo(objectValue, out parent, out child))
                return false;

            // Pairs the parent reference's Path with the row's computer name, so equally named
            // entries on different computers stay distinct.
            CacheKey groupCacheKey = new CacheKey(parent.Path, objectValue.ConfRepObject.ComputerName);

            // The parent group must already be cached by an earlier Write on this instance;
            // otherwise the member row cannot be attached and the write fails.
            if (!_groupCache.TryGetCachedObjectId(groupCacheKey, out objectId))
                throw new InvalidOperationException(
                    string.Format("Unable to find group '{0}' in cache", parent.Path));

            CacheKey gigCacheKey = new CacheKey(child.Path, objectValue.ConfRepObject.ComputerName);

            // A child that is itself a cached group becomes a group-in property on the parent, and
            // no new object is written.
            if (_groupCache.IsObjectCached(gigCacheKey))
            {
                WritePropertyCore(
                    CreateGroupInObjectValue(child.Path),
                    objectId);
            }
            else
            {
                // For any other child a placeholder object is written first unless its key is
                // already in _groupInGroupCache; WriteInternal caches it if its type is a
                // group-in-group type.
                if (!_groupInGroupCache.IsObjectCached(gigCacheKey))
                {
                    // The placeholder is written with -1 as parent id, and its returned id is not
                    // needed here.
                    WriteInternal(
                        CreateObjectValue(child.Path, child.ObjectType, objectValue),
                        -1);
                }

                WritePropertyCore(
                    CreateGroupInGroupObjectValue(child.Path),
                    objectId);
            }

            return true;
        }

        /// <summary>
        /// Single path for property writes, attaching the property to the object with the given
        /// database id.
        /// </summary>
        private int WritePropertyCore(IConfRepObjectPropertyValue objectPropertyValue, int objectId)
        {
            return _bulk.WriteProperty(objectPropertyValue, objectId);
        }

        /// <summary>
        /// Writes the object and caches its id before returning, so later member rows in the same
        /// run can resolve it.
        /// </summary>
        private int WriteInternal(IConfRepObjectValue2 objectValue, int parentId)
        {
                var id = _bulk.Write(objectValue, parentId);

                AddCachedGroupKey(objectValue, id);

                return id;
        }

        private void AddCachedGroupKey(IConfRepObjectValue2 objectValue, int id)
        {
            ObjectIdCache<CacheKey> cache;

            // Group types are checked first; objects of any other type are written but not cached.
            if (GroupTypes.Contains(objectValue.ConfRepObject.ObjectType))
                cache = _groupCache;
            else if (GroupInGroupTypes.Contains(objectValue.ConfRepObject.ObjectType))
                cache = _groupInGroupCache;
            else return;

            // Cached under the object's SID paired with its computer name.
            CacheKey cacheKey = new CacheKey(
                objectValue.ConfRepObject.ObjectSid,
                objectValue.ConfRepObject.ComputerName);

            cache.CacheObjectId(cacheKey, id);
        }

        /// <summary>
        /// Builds a bare object value with an empty property list and null for the last three
        /// constructor arguments.
        /// </summary>
        private static IConfRepObjectValue2 CreateObjectValue(string objectPath, string objectType, IConfRepObjectValue2 childObjectValue)
        {
            return new ConfRepObjectValue2(
                CreateConfRepComputerObject(objectPath, objectType, childObjectValue), new List<IConfRepObjectPropertyValue>(),null,null,null);
        }

        /// <summary>
        /// Copies session, item, computer name and hidden flag from the member row so the
        /// placeholder belongs to the same session and item; the path argument is derived from
        /// objectType.
        /// </summary>
        private static IConfRepComputerObject CreateConfRepComputerObject(string objectPath, string objectType, IConfRepObjectValue2 childObjectValue)
        {
            return new ConfRepComputerObject2(
                CreateConfRepSession(childObjectValue.ConfRepObject.Session),
                CreateConfRepItem(childObjectValue.ConfRepObject.Item),
                Constants.ObjectAndPropertyTypes.WinserverGlobalMember,
                objectType,
                Guid.Empty.ToString(),
                GetGlobalMemberObjectPath(objectType),
                objectPath,
                childObjectValue.ConfRepObject.ComputerName,
                childObjectValue.ConfRepObject.Hidden);
        }

        /// <summary>
        /// Joins type and path with one backslash: type "group" and path "Admins" give
        /// "group\Admins".
        /// </summary>
        private static string GetObjectPath(string type, string path)
        {
            return type + "\\" + path;
        }

        public static string GetGlobalMemberObjectPath(string objectType)
        {
            string pathPrefix = @"\\";
            return pathPrefix + objectType;
        }

        /// <summary>
        /// Copies only id, date and zero-session flag into a new concrete session, so the
        /// placeholder does not share the caller's session instance.
        /// </summary>
        private static ConfRepSession CreateConfRepSession(IConfRepSession session)
        {
            ConfRepSession result = new ConfRepSession();

            result.SessionId = session.SessionId;
            result.SessionDate = session.SessionDate;
            result.ZeroSession = session.ZeroSession;

            return result;
        }

        /// <summary>
        /// Copies only the item name into a new concrete item.
        /// </summary>
        private static ConfRepItem CreateConfRepItem(IConfRepItem item)
        {
            ConfRepItem result = new ConfRepItem();

            result.Name = item.Name;

            return result;
        }

        /// <summary>
        /// Multi-valued property so one group can carry many group-in values; name and original
        /// name are both set to the group-in type, and the value is the child's path.
        /// </summary>
        private static IConfRepObjectPropertyValue CreateGroupInObjectValue(string text)
        {
            ConfRepObjectProperty objProperty = new ConfRepObjectProperty();

            objProperty.IsSingleValued = false;

            objProperty.ObjectPropertyName =
                objProperty.ObjectOriginalPropertyName =
                    Constants.ObjectAndPropertyTypes.WinserverGroupIn;

            return new ConfRepObjectPropertyValue(
                objProperty,
                text);
        }

        /// <summary>
        /// Same shape as CreateGroupInObjectValue but typed as group-in-group, used for children
        /// that are not cached groups.
        /// </summary>
        private static IConfRepObjectPropertyValue CreateGroupInGroupObjectValue(string text)
        {
            ConfRepObjectProperty objProperty = new ConfRepObjectProperty();

            objProperty.IsSingleValued = false;

            objProperty.ObjectPropertyName =
                objProperty.ObjectOriginalPropertyName =
                    Constants.ObjectAndPropertyTypes.WinserverGroupInGroup;

            return new ConfRepObjectPropertyValue(
                objProperty,
                text);
        }

        /// <summary>
        /// Returns false for non-member rows or true with both references filled. A member row
        /// missing either property throws ArgumentException, and one whose value cannot be parsed
        /// throws InvalidOperationException.
        /// </summary>
        private static bool TryGetHierarchicalReferenceInfo(IConfRepObjectValue2 objectValue, out HierarchicalReferenceInfo parent, out HierarchicalReferenceInfo child)
        {
            if (!Constants.ObjectAndPropertyTypes.WinserverGroupMember.Equals(objectValue.ConfRepObject.ObjectType))
            {
                parent = child = null;
                return false;
            }

            // Takes the first property whose name matches ordinally; later duplicates are ignored.
            string parentValue = (from prop in objectValue.PropertyValues
                                  where prop.ObjectProperty.ObjectPropertyName.Equals(PropertyTypes.WinServerGroup)
                                  select prop.Value).FirstOrDefault();


            if (parentValue == null)
                throw new ArgumentException("parent");

            string childValue = (from prop in objectValue.PropertyValues
                                 where prop.ObjectProperty.ObjectPropertyName.Equals(PropertyTypes.WinserverGroupReference)
                                 select prop.Value)
                                .FirstOrDefault();

            if (childValue == null)
                throw new ArgumentException("child");
            
            
            if (!TryParseHierarchicalReferenceInfo(parentValue, out parent))
                throw new InvalidOperationException(
                    string.Format("Unable to parse {0} property value", parentValue));

            if (!TryParseHierarchicalReferenceInfo(childValue, out child))
                throw new InvalidOperationException(
                    string.Format("Unable to parse {0} property value", childValue));

            return true;
        }

        /// <summary>
        /// Hand-written two-pass scan of an XML-like string: the first pass finds the object tag
        /// and its file type, the second picks attribute values from the text after it.
        /// </summary>
        static bool TryParseHierarchicalReferenceInfo(string s, out HierarchicalReferenceInfo info)
        {
            info = null;

            int cursor = 0;

            string servername = null;
            string path = null;
            string filetype = null;
            string objectType = null;

            // Steps one character at a time until a tag is read; if none is found the cursor
            // reaches the end, the second loop does nothing and the result is false.
            while (cursor < s.Length)
            {
                if (TryReadXmlTag(s, ref cursor, out filetype))
                    break;

                ++cursor;
            }

            // Each attribute keeps its first occurrence, because TryReadKeyValueElement refuses a
            // key whose value is already set; attributes before the tag are never seen.
            while (cursor < s.Length)
            {   // sorry, no xmls parsing
                if (servername != null && path != null && objectType != null)
                    break;

                // A successful read has already moved the cursor past the closing quote, so the
                // loop continues without the extra step.
                if (TryReadKeyValueElement(s, Constants.Attributes.Servername, ref cursor, ref servername)) continue;
                if (TryReadKeyValueElement(s, Constants.Attributes.Path, ref cursor, ref path)) continue;
                if (TryReadKeyValueElement(s, Constants.Attributes.ObjectType, ref cursor, ref objectType)) continue;
                
                ++cursor;
            }


            // All four parts are required, and an empty input string also ends here with false.
            if (servername == null || path == null || filetype == null || objectType == null)
                return false;

            // The object type and path are joined by GetObjectPath before being stored.
            info = new HierarchicalReferenceInfo(servername, GetObjectPath(objectType, path), filetype);

            return true;
        }

        /// <summary>
        /// Matches '&lt;' followed by the object tag name, case-insensitively, and returns the text
        /// from after the name up to the next '.', leaving the cursor just past that dot; for
        /// '&lt;', the tag name, then "abc.xyz", the result is "abc". On any mismatch the cursor is
        /// unchanged.
        /// </summary>
        static bool TryReadXmlTag(string s, ref int cursor, out string tag)
        {
            tag = null;

            if (s[cursor] != '<')
                return false;

            if (string.Compare(s, cursor + 1, Constants.Tags.Object, 0,
                                Constants.Tags.Object.Length,
                                StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            var tagStart = cursor + Constants.Tags.Object.Length + 1;

            // No dot after the name means no file type, so the match is rejected.
            var tagEnd = s.IndexOf('.', tagStart);

            if (tagEnd < 0)
                return false;

            tag = s.Substring(tagStart, tagEnd - tagStart);

            cursor = tagEnd + 1;

            return true;
        }

        /// <summary>
        /// Reads key="value" at the cursor, case-insensitive on the key and with no whitespace
        /// allowed around '='; the value is everything up to the next double quote, with no
        /// escaping.
        /// </summary>
        static bool TryReadKeyValueElement(string s, string key, ref int cursor, ref string value)
        {
            int valueStart;
            int valueEnd;

            // A value that is already set is never overwritten, which is what keeps the first
            // occurrence.
            if (value != null) return false;



            if (string.Compare(s, cursor, key, 0, key.Length, StringComparison.OrdinalIgnoreCase) != 0)
                return false;

            if (s[cursor + key.Length] != '=')
                return false;

            if (s[cursor + key.Length + 1] != '\"')
                return false;

            valueStart = cursor + key.Length + 2;
            
            // An unterminated value rejects the match and leaves the cursor where it was.
            valueEnd = s.IndexOf('"', valueStart);

            if (valueEnd < 0)
                return false;

            value = s.Substring(valueStart, valueEnd - valueStart);

            // Moves past the closing quote: for a four-letter key with key="a" at cursor 0,
            // valueStart is 6, the closing quote is at 7 and the cursor becomes 8.
            cursor = valueEnd + 1;

            return true;
        }

        #region properties
        /// <summary>
        /// Passed straight through; the wrapper keeps no copy of the limits.
        /// </summary>
        public SitImportOptions.BulkImportLimits BulkLimits
        {
            get { return _bulk.BulkLimits; }
            set { _bulk.BulkLimits = value; }
        }

        public IDictionary<string, long> TableRows
        {
            get { return _bulk.TableRows; }
        }
        #endregion
        #region methods
        /// <summary>
        /// These pass-through calls bypass the group caches, so nothing here resets or updates
        /// them.
        /// </summary>
        public void BuildNestedSets()
        {
            _bulk.BuildNestedSets();
        }

        public void DeleteSession(IConfRepSession confRepSession)
        {
            _bulk.DeleteSession(confRepSession);
        }

        public void DeleteZeroSession()
        {
            _bulk.DeleteZeroSession();
        }

        public void EndBulk()
        {
            _bulk.EndBulk();
        }

        public void Flush()
        {
            _bulk.Flush();
        }

        public void UpdateSessionNames()
        {
            _bulk.UpdateSessionNames();
        }
        #endregion


        #region new incremental processing

        /// <summary>
        /// The incremental-session calls below forward unchanged to the wrapped manager.
        /// </summary>
        public IEnumerable<IConfRepSession> GetAvailableSessionCollection()
        {
            return _bulk.GetAvailableSessionCollection();
        }
        
        public DateTime GetZeroSessionDateTime()
        {
            return _bulk.GetZeroSessionDateTime();
        }

        public IConfRepSession InitializeSession(DateTime sessionDate, bool isZeroSession)
        {
            return _bulk.InitializeSession(sessionDate, isZeroSession);
        }

        public IConfRepSession InitializeZeroSessionIncrementalUpdate(DateTime sessionDate)
        {
            return _bulk.InitializeZeroSessionIncrementalUpdate(sessionDate);
        }

        public IConfRepSession InitializeZeroSessionIncrementalReupload()
        {
            return _bulk.InitializeZeroSessionIncrementalReupload();
        }

        public void UpdateSessionDateTime(DateTime sessionDate)
        {
            _bulk.UpdateSessionDateTime(sessionDate);
        }

        public void UpdateSecurityNames(IEnumerable<IConfRepSecurityName> securityNames)
        {
            _bulk.UpdateSecurityNames(securityNames);
        }

        public void SwitchObjectsHiddenState(string originalSid, string sid)
        {
            _bulk.SwitchObjectsHiddenState(originalSid, sid);
        }
        
        public void DeleteHiddenObjects()
        {
            _bulk.DeleteHiddenObjects();
        }
        #endregion

        public int GetDbVersion()
        {
            return _bulk.GetDbVersion();
        }

        public IEnumerable<string> DeleteOldItems(string[] itemList)
        {
            return _bulk.DeleteOldItems(itemList);
        }

        public void OptimizeDatabase()
        {
            _bulk.OptimizeDatabase();
        }

        /// <summary>
        /// Immutable holder for one parsed reference: a path, an object type and a file type.
        /// </summary>
        private sealed class HierarchicalReferenceInfo
        {
            private readonly string _path;
            private readonly string _objectType;
            private readonly string _fileType;

            public HierarchicalReferenceInfo(string path, string objectType, string fileType)
            {
                _path = path;
                _objectType = objectType;
                _fileType = fileType;
            }

            public string Path
            {
                get { return _path; }
            }

            public string ObjectType
            {
                get { return _objectType; }
            }

            public string FileType
            {
                get { return _fileType; }
            }
        }

        /// <summary>
        /// Cache key comparing id and computer name ordinally and case-sensitively; null parts are
        /// allowed and two nulls compare equal.
        /// </summary>
        private sealed class CacheKey
        {
            private readonly string _id;
            private readonly string _computerName;

            public CacheKey(string id, string computerName)
            {
                _id = id;
                _computerName = computerName;
            }

            public string Id
            {
                get { return _id; }
            }

            public string ComputerName
            {
                get { return _computerName; }
            }

            private bool Equals(CacheKey other)
            {
                return string.Equals(Id, other.Id) && string.Equals(ComputerName, other.ComputerName);
            }

            public override bool Equals(object obj)
            {
                if (obj == null)
                    return false;

                if (ReferenceEquals(this, obj))
                    return true;

                // Exact type match; since the class is sealed this only rejects objects of other
                // types.
                if (obj.GetType() != GetType())
                    return false;

                return Equals((CacheKey)obj);
            }

            public override int GetHashCode()
            {
                // unchecked lets the multiply by 397 wrap on overflow instead of throwing in a
                // checked build; a null part contributes 0.
                unchecked
                {
                    return ((Id != null ? Id.GetHashCode() : 0) * 397) ^
                           (ComputerName != null ? ComputerName.GetHashCode() : 0);
                }
            }
        }
    }
}

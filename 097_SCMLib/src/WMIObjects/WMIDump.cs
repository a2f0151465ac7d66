/*
 * Loads a text snapshot of WMI objects into ZipHashtable4 tables and computes the differences
 * between two such snapshots. Deserialize reads one object per line and sends '*' lines to an
 * ignore table. It routes account, domain and group records through AddLug to build virtual user
 * and group objects, and stores everything else by full name. Compare then walks the new and old
 * tables through findAddModObjects and findRemModObjects, filling the added, removed, modified and
 * device dictionaries that the Get accessors return. The server name and the shared SID-to-name
 * map must be set before Deserialize runs, because group resolution reads them.
 */
using System;
using System.IO;
using System.Data;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerAnalysis;

namespace SCMLib.WMIObjects
{
    public class WMIDump : IDisposable
    {
        /// <summary>
        /// All parsed objects, keyed by full name with case ignored; keys and values are turned
        /// into bytes by WMIDump_KeyProvider and WMIObjectToBytes.
        /// </summary>
        private ZipHashtable4<string, WMIObject> m_dumpWMI;
        /// <summary>
        /// Names taken from '*' lines of the input; FindIgnoredObject matches both whole names and
        /// bare class names against this table.
        /// </summary>
        private ZipHashtable4<string, WMIObject> m_ignoredWMI;
        // selected added and removed objects
        private Dictionary<string, WMIObject> m_dictAdded = new Dictionary<string, WMIObject>(StringComparer.OrdinalIgnoreCase);
        private Dictionary<string, WMIObject> m_dictRemoved = new Dictionary<string, WMIObject>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Diff objects produced by WMIObject.Compare, keyed by the old object's full name; each
        /// holds only the properties whose values changed.
        /// </summary>
        private Dictionary<string, WMIObject> m_dictModified = new Dictionary<string, WMIObject>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Device objects (see IsDeviceObject) from both dumps, filled before the ignore check so
        /// ignored devices are included.
        /// </summary>
        private Dictionary<string, WMIObject> m_dictDevice = new Dictionary<string, WMIObject>(StringComparer.OrdinalIgnoreCase);
        private string m_strServer;
        /// <summary>
        /// Matches a whole name such as Win32_PnPEntity.DeviceID="..." or the Win32_PCIDevice form;
        /// the escaped dot is matched literally and the anchors require the closing quote to end
        /// the string.
        /// </summary>
        private readonly string _deviceObjectRegExPattern = @"^Win32_(PCIDevice|PnPEntity)" + Regex.Escape(".DeviceID") + @"=""(.*?)""$";
        /// <summary>
        /// Replaced by the constructor argument, so SIDs resolved during deserialization are
        /// written into the caller's dictionary.
        /// </summary>
        private IDictionary<string, string> _sidToname = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private bool _disposed;
        private ServerHelper m_srvHelper = new ServerHelper();

        /// <summary>
        /// Both tables use the same key and value converters and a case-insensitive comparer, so
        /// names that differ only in case are one entry.
        /// </summary>
        public WMIDump()
        {
            m_dumpWMI = new ZipHashtable4<string, WMIObject>(new WMIDump_KeyProvider(), new WMIObjectToBytes(), StringComparer.OrdinalIgnoreCase);
            m_ignoredWMI = new ZipHashtable4<string, WMIObject>(new WMIDump_KeyProvider(), new WMIObjectToBytes(), StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Server and SID map are stored before Deserialize because AddVirtLocalGroups, reached
        /// through AddLug, reads both while the input is parsed.
        /// </summary>
        public WMIDump(InputConveyer<string> input, string server, IDictionary<string, string> sidToname)
            : this()
        {
            _sidToname = sidToname;
            m_strServer = server;
            Deserialize(input);
        }

        /// <summary>
        /// Returns the text before the first dot, e.g. Win32_Process.Handle="1" gives
        /// Win32_Process; a name with no dot, or with its dot at position 0, is returned whole.
        /// </summary>
        public static string GetWmiClassName(string strPath)
        {
            string strRet = strPath;
            int index = strRet.IndexOf('.');
            if (index > 0)
                strRet = strRet.Substring(0, index);

            return strRet;
        }

        // Return true if there are  any differences
        public bool Compare(WMIDump oldDump, WMIDump newDump, Func<bool, bool> handleEmptySnapshot = null)
        {
            bool bDiff1 = default(bool);
            bool bDiff2 = default(bool);
            // An empty snapshot ends the comparison with no differences unless a callback is given
            // and returns true; it receives false for an empty old dump and true for an empty new
            // one.
            if (oldDump.m_dumpWMI.Count == 0)
            {
                if (handleEmptySnapshot == null || handleEmptySnapshot(false) == false)
                    return false;
            }
            if (newDump.m_dumpWMI.Count == 0)
            {
                if (handleEmptySnapshot == null || handleEmptySnapshot(true) == false)
                    return false;
            }

            // The Dictionaries are cleared in case of repeated invocation
            m_dictAdded.Clear();
            m_dictRemoved.Clear();
            // Order matters: findAddModObjects fills m_dictDevice from the new dump first, so
            // findRemModObjects only adds old device objects whose names are not already there.
            // Any device object in the new dump makes the result true.
            bDiff1 = this.findAddModObjects(oldDump, newDump);
            bDiff2 = this.findRemModObjects(oldDump, newDump);
            return bDiff1 || bDiff2;
        }

        public IDictionary<string, WMIObject> GetDictAddedObjects()
        {
            return m_dictAdded;
        }

        public IDictionary<string, WMIObject> GetDictRemovedObjects()
        {
            return m_dictRemoved;
        }

        public IDictionary<string, WMIObject> GetDictModifiedObjects()
        {
            return m_dictModified;
        }

        public IDictionary<string, WMIObject> GetDeviceObjects()
        {
            return m_dictDevice;
        }

        /// <summary>
        /// Empties both tables and the added, removed and modified dictionaries; the device
        /// dictionary is not among them.
        /// </summary>
        public void Clear()
        {
            m_dumpWMI.Clear();
            m_dictAdded.Clear();
            m_ignoredWMI.Clear();
            m_dictModified.Clear();
            m_dictRemoved.Clear();
        }

        /// <summary>
        /// Merges virtual users and virtual groups built from the same account records; their names
        /// start with different class names, and Add throws on a repeated key.
        /// </summary>
        public IDictionary<string, WMIObject> AddLug(IDictionary<string, WMIObject> lug)
        {
            var virtualGroups = AddVirtLocalUsers(lug);
            foreach (var group in AddVirtLocalGroups(lug))
            {
                virtualGroups.Add(group.Key, group.Value);
            }
            return virtualGroups;
        }


        /// <summary>
        /// Only Win32_Account records whose SIDType is "1" are copied; the copy keeps every
        /// property but is renamed to Win32_UserAccount.Name=" followed by its Name value, then
        /// escaped. Records without Name are dropped, and a repeated name overwrites the earlier
        /// copy.
        /// </summary>
        public IDictionary<string, WMIObject> AddVirtLocalUsers(IDictionary<string, WMIObject> lug)
        {
            var dictVirt = new Dictionary<string, WMIObject>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in lug)
            {
                // Keys are stored escaped, so they are unescaped before the class name is read.
                if (!string.Equals(GetWmiClassName(Funcs.UnescapeString(item.Key)), "Win32_Account", StringComparison.OrdinalIgnoreCase))
                    continue;

                WMIObject wmiObj = item.Value;
                WMIObjectProperty prop = wmiObj.FindPropertyNoCase("SIDType");
                if (prop != null && string.Equals(prop.GetStrValue(), "1", StringComparison.OrdinalIgnoreCase))
                {
                    // take the same properties and rename only one property
                    WMIObject objAdd = new WMIObject(wmiObj);
                    //UserObjects:
                    WMIObjectProperty wmiProp = objAdd.FindPropertyNoCase(@"Name");
                    if (wmiProp != null)
                    {
                        string strName = @"Win32_UserAccount.Name=""" + wmiProp.GetStrValue();
                        objAdd.SetStrFullName(Funcs.EscapeString(strName, false));
                        dictVirt[objAdd.GetStrFullName()] = objAdd;
                    }
                }
            }
            return dictVirt;
        }

        /// <summary>
        /// Turns each Win32_Domain record into a Win32_VirtualGroup object whose group-members
        /// property lists member SIDs. Win32_Group records act as links: each names a domain record
        /// through its Domain property and a member through GroupComponent, and that member's SID
        /// is added to the matching domain's list.
        /// </summary>
        public IDictionary<string, WMIObject> AddVirtLocalGroups(IDictionary<string, WMIObject> lug)
        {
            var dictVirt = new Dictionary<string, WMIObject>(StringComparer.OrdinalIgnoreCase);
            // These two use the default case-sensitive comparer, so the Domain lookup below must
            // match the stored full name exactly.
            var dictDomains = new Dictionary<string, WMIObject>();
            var dictRecord = new Dictionary<string, WMIObject>();
            foreach (var item in lug)
            {
                var strClassName = GetWmiClassName(Funcs.UnescapeString(item.Key));

                // accumulate Win32_Account Domain objects
                if (string.Equals(strClassName, "Win32_Domain", StringComparison.OrdinalIgnoreCase))
                {
                    WMIObject obj = new WMIObject(item.Value);
                    dictDomains[obj.GetStrFullName()] = obj;
                }
                // accumulate Win32_Account Group objects in temp dictionary
                if (string.Equals(strClassName, "Win32_Group", StringComparison.OrdinalIgnoreCase))
                {
                    WMIObject wmiObj = new WMIObject(item.Value);
                    dictRecord[wmiObj.GetStrFullName()] = wmiObj;
                }
            }

            //fill virtual groups
            var virtGroupMembers = new Dictionary<string, List<string>>();
            foreach (var item in dictRecord)
            {
                WMIObject wmiObj = item.Value;
                WMIObjectProperty wmiObjProp = wmiObj.FindPropertyNoCase(@"Domain");
                if (wmiObjProp == null)
                    continue;
                // The Domain value is unescaped, re-escaped and stripped the same way as input
                // paths, so it has the form of the keys in dictDomains.
                var strDomain = WMIObject.GetWMIObjectNameFromPath(Funcs.EscapeString(Funcs.UnescapeString(wmiObjProp.GetStrValue()), false));
                WMIObject objDomain;
                dictDomains.TryGetValue(strDomain, out objDomain);
                if (objDomain == null)
                    continue;
		            WMIObjectProperty objPropMembers = wmiObj.FindPropertyNoCase(@"GroupComponent");
		            if (objPropMembers == null)
			            continue;

		            var strObjMembers = WMIObject.GetWMIObjectNameFromPath(Funcs.EscapeString(Funcs.UnescapeString(objPropMembers.GetStrValue()), false));

                if (string.IsNullOrEmpty(strObjMembers))
                    continue;

                // GroupComponent carries key=value pairs; e.g. Domain="PC",Name="bob" gives the
                // account PC\bob, a missing Domain gives just bob, and a missing Name leaves the
                // account null.
                var strDomainName = Funcs.UnescapeString(GetStrValueFromArrayValue(strObjMembers, @"Domain"));
                var strDomainMember = Funcs.UnescapeString(GetStrValueFromArrayValue(strObjMembers, @"Name"));
                var strSIDAccount = Funcs.UnescapeString(GetStrValueFromArrayValue(strObjMembers, @"SID"));

                string strAccount = null;
                if (!string.IsNullOrEmpty(strDomainMember))
                {
                    if (!string.IsNullOrEmpty(strDomainName))
                    {
                        strAccount = strDomainName + @"\" + strDomainMember;
                    }
                    else
                    {
                        strAccount = strDomainMember;
                    }
                }

                // fill virtual group name
                List<string> lstMembers;
                // The list is keyed by the domain record's full name, the same key used when the
                // virtual groups are built below.
                if (!virtGroupMembers.TryGetValue(objDomain.GetStrFullName(), out lstMembers))
                {
                    lstMembers = new List<string>();
                    virtGroupMembers[objDomain.GetStrFullName()] = lstMembers;
                }

                try
                {
                    System.Security.Principal.SecurityIdentifier si;
                    // A SID given in the member path is parsed directly; otherwise the account
                    // name is looked up on m_strServer.
                    if (string.IsNullOrEmpty(strSIDAccount))
                        si = ServerHelper.LookupAccountName(m_strServer, strAccount);
                    else
                        si = new System.Security.Principal.SecurityIdentifier(strSIDAccount);

                    // A failed lookup or parse is traced and skips only that member, so a group
                    // can end up with fewer members than it has links.
                    _sidToname[si.Value] = strAccount;
                    lstMembers.Add(si.Value);
                }
                catch (Exception ex)
                {
                    Tracer.TraceFormatInfo("Could not find SID for {0} : {1}", strAccount, ex);
                }

            }

            //create virtual groups
            foreach (var item in dictDomains)
            {
                WMIObject objValue = item.Value;
                List<string> objMembers;
                // Domain records with no resolved members still become virtual groups, with an
                // empty members value.
                if (!virtGroupMembers.TryGetValue(objValue.GetStrFullName(), out objMembers))
                    objMembers = new List<string>();
                // Members are escaped and joined with ';', then the trailing separator is trimmed:
                // two SIDs A and B give "A;B" in escaped form.
                var strMembers = new System.Text.StringBuilder();
                foreach (string strWmiSID in objMembers)
                {
                    strMembers.Append(Funcs.EscapeString(strWmiSID));
                    strMembers.Append(';');
                }
                var prop = new WMIObjectProperty(WMIParser.Property_GroupMembers, strMembers.ToString().TrimEnd(';'));
                WMIObject obj = new WMIObject(item.Value);
                WMIObjectProperty wmiProp = obj.FindPropertyNoCase(@"Name");
                if (wmiProp != null)
                {
                    // Domain records without a Name property produce no virtual group.
                    string strName = @"Win32_VirtualGroup.Name=""" + wmiProp.GetStrValue();
                    obj.SetStrFullName(Funcs.EscapeString(strName, false));
                    obj.AddProperty(prop);
                    dictVirt[obj.GetStrFullName()] = obj;
                }
            }

            return dictVirt;
        }

        /// <summary>
        /// Returns null when the name is not in the dump; lookup ignores case.
        /// </summary>
        public WMIObject FindObject(string strObjectName)
        {
            WMIObject wmiObject;
            m_dumpWMI.TryGetValue(strObjectName, out wmiObject);
            return wmiObject;
        }

        /// <summary>
        /// Checks for an ignore entry covering the whole class, then for the exact name, and for
        /// registry classes walks up the key path.
        /// </summary>
        public WMIObject FindIgnoredObject(string strObjectName)
        {
            WMIObject wmiObject;
            string prefix = null;
            var parts = strObjectName.Split('.');
            if (parts.Length != 0)
                prefix = parts[0];

            // Check qualified name AND non-qualified name
            if (prefix != null && m_ignoredWMI.TryGetValue(prefix, out wmiObject))
                return wmiObject;
            if (m_ignoredWMI.TryGetValue(strObjectName, out wmiObject))
                return wmiObject;

            // for Registry detection
            if (StringComparer.OrdinalIgnoreCase.Equals(prefix, "StdRegProv") || prefix.StartsWith("Registry", StringComparison.OrdinalIgnoreCase))
            {
                // Each pass cuts the name at its last backslash and appends a dot, e.g.
                // StdRegProv.X\A\B tries StdRegProv.X\A. and then StdRegProv.X.; the loop ends at
                // the first match or when no backslash remains.
                string strNormalName = strObjectName;
                do
                {
                    int index = strNormalName.LastIndexOf('\\');
                    if (index == -1)
                        break;
                    strNormalName = strNormalName.Remove(index) + ".";
                } while (!m_ignoredWMI.TryGetValue(strNormalName, out wmiObject));
            }

            // A failed TryGetValue leaves null in wmiObject, so null means no ignore entry
            // applies.
            return wmiObject;
        }

        public bool IsDeviceObject(string strObjectName)
        {
            return Regex.IsMatch(strObjectName, _deviceObjectRegExPattern, RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// Returns false only for a null input; both tables are cleared first, so a second call
        /// replaces the earlier contents.
        /// </summary>
        bool Deserialize(InputConveyer<string> input)
        {
            string str;

            if (input == null)
                return false;

            WMIObject wmiParent = null;
            WMIObject wmiCurrent;
            string[] parents = null;
            WMIObject parentWMI;

            m_dumpWMI.Clear();
            // the same work for m_ignoredWMI
            m_ignoredWMI.Clear();

            // need for Virt Local Groups only
            using (var dictLocal = new ZipHashtable4<string, WMIObject>(null,
                    new WMIObjectToBytes(),
                    StringComparer.OrdinalIgnoreCase))
            {
                while ((str = input.Read()) != null)
                {
                    try
                    {
                        // Blank lines and lines starting with '#' are skipped. A '*' line names an
                        // ignored object: the text after '*' up to the first '#' becomes an object
                        // name in m_ignoredWMI, and a repeat is traced and dropped.
                        str = str.Trim();
                        if (str.Length == 0) continue;
                        if (str.Substring(0, 1) == "#") continue;
                        if (str.Substring(0, 1) == "*")
                        {
                            // Parse graph
                            string[] aParsed = str.Substring(1).Split("#".ToCharArray());
                            
                            if (aParsed.Length == 0) continue;
                            parents = aParsed;
                            parentWMI = new WMIObject(WMIObject.GetWMIObjectNameFromPath(parents[0]));
                            wmiParent = parentWMI;

                            try
                            {
                                m_ignoredWMI.Add(wmiParent.GetStrFullName(), wmiParent);
                            }
                            catch (ArgumentException pEx1)
                            {
                                Tracer.TraceFormatInfo("Object {0} is already ignored: {1}", wmiParent.GetStrFullName(), pEx1);
                            }
                            continue;
                        }

                        // Every other line is an object in the ReadFromLine format.
                        wmiCurrent = WMIObject.ReadFromLine(str);
                        var strClassName = GetWmiClassName(Funcs.UnescapeString(wmiCurrent.GetStrFullName()));
                        // Account, domain and group records go only to the temporary table; they
                        // reach m_dumpWMI later as virtual objects built by AddLug.
                        if (string.Equals(strClassName, "Win32_Account", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(strClassName, "Win32_Domain", StringComparison.OrdinalIgnoreCase) ||
                            string.Equals(strClassName, "Win32_Group", StringComparison.OrdinalIgnoreCase))
                        {
                            dictLocal.Add(wmiCurrent.GetStrFullName(), wmiCurrent);
                            continue;
                        }
                        // the only solution - use only "normal" cases
                        try
                        {
                            // On a repeated name the first object is kept and the repeat is
                            // traced.
                            m_dumpWMI.Add(wmiCurrent.GetStrFullName(), wmiCurrent);
                        }
                        catch (ArgumentException pEx1)
                        {
                            Tracer.TraceFormatInfo("Object {0} is already in the dump: {1}", wmiCurrent.GetStrFullName(), pEx1);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An error on one line is traced with that line's text, and parsing
                        // continues with the next line.
                        Tracer.TraceFormatInfo("Parsing error {0}: {1}", str, ex);
                    }
                }
                // Virtual users and groups are added after all lines are read, because group
                // building needs every domain and group record at once.
                foreach (var item in AddLug(dictLocal))
                    m_dumpWMI.Add(item.Key, item.Value);
            }

            return true;
        }

        /// <summary>
        /// Reports every new-dump name that is absent from the old dump, skipping names the old
        /// dump ignores; device objects are recorded before the ignore check.
        /// </summary>
        private bool findAddModObjects(WMIDump oldDump, WMIDump newDump)
        {
            string objName;
            bool bAdded = false;
            foreach (string key in newDump.m_dumpWMI.Keys)
            {
                objName = key;
                if (this.IsDeviceObject(objName))
                {
                    WMIObject wmiObj = new WMIObject(newDump.m_dumpWMI[objName]);
                    m_dictDevice[objName] = wmiObj;
                    bAdded = true;
                }

                // Ignore selected objects
                if (oldDump.FindIgnoredObject(objName) != null)
                    continue;
                        // if not member of old dump, mark as added
                        if (oldDump.m_dumpWMI.ContainsKey(objName) == false)
                {
                    WMIObject wmiObj = new WMIObject(newDump.m_dumpWMI[objName]);
                    m_dictAdded.Add(objName, wmiObj);
                    bAdded = true;
                }
            };
            return bAdded;
        }

        /// <summary>
        /// For each old-dump name that the new dump does not ignore: if present in the new dump its
        /// properties are compared, otherwise it is recorded as removed. The local named wmiObjOld
        /// receives the new dump's object.
        /// </summary>
        private bool findRemModObjects(WMIDump oldDump, WMIDump newDump)
        {
            string objName;
            bool bRemoved = false;
            foreach (string key in oldDump.m_dumpWMI.Keys)
            {
                objName = key;
                WMIObject wmiObjOld;
                if (this.IsDeviceObject(objName))
                {
                    if (m_dictDevice.ContainsKey(objName) == false)
                    {
                        WMIObject wmiObj = new WMIObject(oldDump.m_dumpWMI[objName]);
                        m_dictDevice.Add(objName, wmiObj);
                        bRemoved = true;
                    }
                }

                // Ignore selected objects
                if (newDump.FindIgnoredObject(objName) != null)
                    continue;
                // if not member of new dump, mark as deleted

                if (newDump.m_dumpWMI.TryGetValue(objName, out wmiObjOld))
                {// if member of new dump, check for modifications
                    WMIObject wmiOldRO = new WMIObject(oldDump.m_dumpWMI[objName]);
                    WMIObject wmiObj = new WMIObject();
                    // Compare resets wmiObj to the old name and keeps only changed properties, so
                    // an object is stored only when a value changed.
                    if (wmiObj.Compare(wmiOldRO, wmiObjOld))
                    {
                        m_dictModified.Add(wmiObj.GetStrFullName(), wmiObj);
                        bRemoved = true;
                    }
                }
                else
                {
                    WMIObject wmiObj = new WMIObject(oldDump.m_dumpWMI[objName]);
                    m_dictRemoved.Add(objName, wmiObj);
                    bRemoved = true;
                }
            };
            return bRemoved;
        }

        /// <summary>
        /// Drops everything up to the first dot, splits the rest into comma-separated name=value
        /// pairs with surrounding quotes trimmed, and returns the value for the requested name
        /// ignoring case, or null. E.g. Win32_X.Name="bob",SID="S" gives bob for Name.
        /// </summary>
        private string GetStrValueFromArrayValue(string array, string strValueName)
        {
            string strValue = null;
            var index = array.IndexOf('.');
            array = array.Remove(0, index + 1);
            string[] aValues = array.Split(',');
            var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string elem in aValues)
            {
                string[] aPairs = elem.Split('=');
                dict[aPairs[0]] = aPairs[1].Trim('"');
            }
            dict.TryGetValue(strValueName, out strValue);
            return strValue;
        }

        /// <summary>
        /// Disposes the temporary files for scan processing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Disposes the temporary files for scan processing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeat calls do nothing; only the two tables are disposed here.
            if (!_disposed)
            {
                if (disposing)
                {
                    if (m_dumpWMI != null)
                        m_dumpWMI.Dispose();
                    if (m_ignoredWMI != null)
                        m_ignoredWMI.Dispose();
                }
                _disposed = true;
            }
        }
        /// <summary>
        /// Stores keys as UTF-8 bytes; GetSize reports the encoded byte count, which differs from
        /// the character count for non-ASCII names.
        /// </summary>
        private sealed class WMIDump_KeyProvider : BinaryProvider<string>
        {
            public override string FromByteArray(byte[] b, int o, int c)
            {
                return System.Text.Encoding.UTF8.GetString(b, o, c);
            }

            public override byte[] ToByteArray(string v)
            {
                return System.Text.Encoding.UTF8.GetBytes(v);
            }

            public override int GetSize(string v)
            {
                return System.Text.Encoding.UTF8.GetByteCount(v);
            }

            public override void ToByteArray(string v, byte[] b, int o, int c)
            {
                System.Text.Encoding.UTF8.GetBytes(v, 0, v.Length, b, o);
            }
        }
        /// <summary>
        /// Stores objects as BinaryFormatter output, which relies on WMIObject being marked
        /// Serializable; null maps to null in both directions.
        /// </summary>
        public class WMIObjectToBytes : BinaryProvider<WMIObject>
        {
            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter _formatter =
                 new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

            public override WMIObject FromByteArray(byte[] input, int offset, int count)
            {
                if (input == null)
                    return null;

                using (var ms = new MemoryStream())
                {
                    ms.Write(input, offset, count);
                    ms.Position = 0;
                    return (WMIObject)_formatter.Deserialize(ms);
                }
            }

            public override byte[] ToByteArray(WMIObject obj)
            {
                if (obj == null)
                    return null;

                using (var ms = new MemoryStream())
                {
                    _formatter.Serialize(ms, obj);
                    return ms.ToArray();
                }
            }

            public override int GetSize(WMIObject obj)
            {
                return base.GetSize(obj);
            }
            /// <summary>
            /// Writes at the stream's current position and returns the number of bytes written.
            /// </summary>
            public override int ToByteArray(WMIObject obj, MemoryStream ms)
            {
                long start = ms.Position;
                _formatter.Serialize(ms, obj);
                return (int)(ms.Position - start);
            }
        }
    };
}

/*
 * Reads and writes a comma-separated file of audit settings, wraps a single audit option value for
 * formatting and parsing, and provides a list of AUDIT_POLICY_INFORMATION entries that also serves
 * as a custom marshaler. AuditCsvParser turns file rows into an AuditCsvRules object, either a
 * GUID-to-option map or raw lines it does not interpret, and writes that object back in the same
 * shape. AuditPolicyInformationCollection copies its items into one contiguous native block, or
 * reads a counted block back into a new list. It remembers which of two free routines must release
 * the last block it handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace LocalPolicyEditor
{
    /// <summary>
    /// Bound to one file path for both reading and writing, so a read, edit and write cycle
    /// round-trips the same file.
    /// </summary>
    internal class AuditCsvParser
    {
        private string filePath;

        public AuditCsvParser(string filePath) => this.filePath = filePath;

        /// <summary>
        /// Subcategory names whose rows are kept verbatim rather than parsed, matched against the
        /// third column by IsExcludedSubcategory.
        /// </summary>
        private static List<string> excludedSubcategoryNames = new List<string>(new string[2]
        {
            ResourceStringCache.LookupString(-1028950189),
            ResourceStringCache.LookupString(-1028950194)
        });

        /// <summary>
        /// Skips the first line, splits each later line on commas and sorts it. Rows flagged by the
        /// two checks are stored unchanged. All others need a GUID in field 3 and an integer in
        /// field 6. For example, a row whose field 6 is "3" maps its GUID to (CsvAuditOption)3. A
        /// repeated GUID keeps the value from its last row.
        /// </summary>
        public AuditCsvRules ReadAuditCsv()
        {
            string[] strArray1;
            Dictionary<Guid, CsvAuditOption> csvAuditOptionDict = new Dictionary<Guid, CsvAuditOption>();
            List<string> unparsedRows = new List<string>();
            // True only until the first line is read, which is treated as a header and dropped.
            bool flag = true;

            // The finally block disposes the reader even when a GUID or integer in a row fails to
            // parse.
            StreamReader streamReader = new StreamReader(this.filePath, Encoding.UTF8);
            try
            {
                while (true)
                {
                    string str1 = streamReader.ReadLine();
                    if (str1 != null)
                    {
                        if (flag)
                            flag = false;
                        else
                        {
                            strArray1 = str1.Split(new char[1]
                            {
                                ','
                            });
                            // Checked before parsing, so kept rows need no valid GUID or number in
                            // fields 3 and 6.
                            if (this.HasExclusionSetting(strArray1) || this.IsExcludedSubcategory(strArray1))
                                unparsedRows.Add(str1);
                            else
                            {
                                Guid key = new Guid(strArray1[3]);
                                var option = (CsvAuditOption)Int32.Parse(strArray1[6]);
                                csvAuditOptionDict[key] = option;
                            }
                        }
                    }
                    else
                        break;
                }
            }
            finally
            {
                if (streamReader != null)
                    streamReader.Dispose();
            }
            return new AuditCsvRules((IDictionary<Guid, CsvAuditOption>)csvAuditOptionDict, (ICollection<string>)unparsedRows);
        }

        /// <summary>
        /// A row counts as an exclusion setting when both field 1 and field 5 are non-empty.
        /// </summary>
        private bool HasExclusionSetting(string[] parsedLine)
        {
            return !string.IsNullOrEmpty(parsedLine[1]) && !string.IsNullOrEmpty(parsedLine[5]);
        }

        /// <summary>
        /// Requires a non-empty field 1 and a field 2 that exactly matches one of the excluded
        /// names; the comparison is case-sensitive.
        /// </summary>
        private bool IsExcludedSubcategory(string[] parsedLine)
        {
            return !(parsedLine[1] == string.Empty) && excludedSubcategoryNames.Contains(parsedLine[2]);
        }

        /// <summary>
        /// Rebuilds the whole file in memory, then replaces it. A header line comes first, then one
        /// generated row per configured subcategory, then the kept lines in their stored order.
        /// Subcategories set to NotConfigured produce no row, so reading the file again drops them
        /// from the map.
        /// </summary>
        public void WriteAuditCsv(AuditCsvRules csvRules)
        {
            Guid guid;
            var stringBuilder = new StringBuilder(ResourceStringCache.LookupString(-1028950171));
            stringBuilder.AppendLine();
            foreach (var key in csvRules.Subcategories.Keys)
            {
                guid = key;
                if (csvRules.Subcategories[guid] == CsvAuditOption.NotConfigured)
                    continue;

                // The template is split again for every row so that each row starts from fresh
                // fields. Only fields 1, 2, 3 and 6 are overwritten, which requires the template
                // to have at least seven fields.
                string[] strArray = ResourceStringCache.LookupString(-1028950171).Split(new char[1] { ',' });
                strArray[1] = ResourceStringCache.LookupString(-1028950168);
                strArray[2] = ResourceStringCache.LookupString(-1028950168);
                strArray[3] = guid.ToString();
                strArray[6] = ((int)csvRules.Subcategories[guid]).ToString();
                stringBuilder.AppendLine(string.Join(ResourceStringCache.LookupString(-1028950256), strArray));
            }

            foreach (var unparsedLine in csvRules.UnparsedLines)
                stringBuilder.AppendLine(unparsedLine);

            // Replaces any existing content; nothing is appended.
            File.WriteAllText(this.filePath, stringBuilder.ToString(), Encoding.UTF8);
        }
    }

    /// <summary>
    /// Result of a CSV read and input to a write: parsed subcategory options plus rows to be
    /// written back untouched.
    /// </summary>
    internal class AuditCsvRules
    {
        private IDictionary<Guid, CsvAuditOption> subcategories = (IDictionary<Guid, CsvAuditOption>)new Dictionary<Guid, CsvAuditOption>();
        private List<string> unparsedLines = new List<string>();

        public AuditCsvRules()
        {
        }

        /// <summary>
        /// Copies both inputs, so later changes to the caller's collections do not reach this
        /// object.
        /// </summary>
        public AuditCsvRules(IDictionary<Guid, CsvAuditOption> subcategoriesDict, ICollection<string> unparsedRows)
        {
            this.subcategories = (IDictionary<Guid, CsvAuditOption>)new Dictionary<Guid, CsvAuditOption>(subcategoriesDict);
            this.unparsedLines = new List<string>((IEnumerable<string>)unparsedRows);
        }

        /// <summary>
        /// Returns the live dictionary, so callers edit options in place before passing the object
        /// to WriteAuditCsv.
        /// </summary>
        public IDictionary<Guid, CsvAuditOption> Subcategories
        {
            get
            {
                var ret = this.subcategories;
                return ret;
            }
        }

        /// <summary>
        /// Exposed through a read-only wrapper; kept lines can only be supplied through the
        /// constructor.
        /// </summary>
        public ICollection<string> UnparsedLines
        {
            get
            {
                var ret = this.unparsedLines.AsReadOnly();
                return (ICollection<string>)ret;
            }
        }
    }

    /// <summary>
    /// Wraps one AuditEventOption so it can be converted to int or back to the enum, formatted per
    /// subcategory and parsed from text.
    /// </summary>
    internal class AuditEventOptionObject
    {
        private AuditEventOption auditOption;

        [DllImport("advapi32", EntryPoint = "AuditLookupSubCategoryName", SetLastError = true)]
        private static extern bool AuditLookupSubCategoryName(ref Guid pSubCategoryGuid, out string ppszSubCategoryName);

        public AuditEventOptionObject(AuditEventOption auditOption) => this.auditOption = auditOption;

        /// <summary>
        /// Gets the subcategory name from the native lookup. If that call throws, it falls back to
        /// AuditPolicyList instead; a false return does not trigger the fallback. Passing this into
        /// the format arguments invokes the parameterless ToString below.
        /// </summary>
        public string ToString(Guid subCategory)
        {
            string str1;
            try
            {
                AuditEventOptionObject.AuditLookupSubCategoryName(ref subCategory, out str1);
            }
            catch
            {
                var str = AuditPolicyList.GetSubcategoryNameBySubcategory(subCategory);
                str1 = str;
            }

            return string.Format(ResourceStringCache.LookupString(-1028950248), (object)str1, (object)subCategory, (object)this, (object)(int)this.auditOption);
        }

        public static explicit operator int(AuditEventOptionObject optionObj)
        {
            var auditOption = optionObj.auditOption;
            return (int)auditOption;
        }

        public static implicit operator AuditEventOption(AuditEventOptionObject optionObj)
        {
            var auditOption = optionObj.auditOption;
            return auditOption;
        }

        /// <summary>
        /// Uses the enum's own name and swaps one looked-up substring for another.
        /// </summary>
        public override string ToString()
        {
            var str = this.auditOption.ToString().Replace(ResourceStringCache.LookupString(-1028950256), ResourceStringCache.LookupString(-1028950225));
            return str;
        }

        /// <summary>
        /// The input must match the looked-up pattern. Group 4 supplies the GUID written to
        /// subCategory and group 7 the integer option. On a failed match the groups are empty and
        /// the GUID constructor throws.
        /// </summary>
        public static AuditEventOptionObject Parse(string optionString, out Guid subCategory)
        {
            var match = Regex.Match(optionString, ResourceStringCache.LookupString(-1028950060));
            subCategory = new Guid(match.Groups[4].Value);
            var num = int.Parse(match.Groups[7].Value);
            return new AuditEventOptionObject((AuditEventOption)num);
        }
    }

    /// <summary>
    /// Doubles as a custom marshaler. The runtime obtains it through GetInstance(string), which
    /// always hands out the single static instance, so marshaling state is shared across calls.
    /// </summary>
    public class AuditPolicyInformationCollection : IList<AUDIT_POLICY_INFORMATION>, ICollection<AUDIT_POLICY_INFORMATION>, IEnumerable<AUDIT_POLICY_INFORMATION>, IEnumerable, ICustomMarshaler
    {
        public AuditPolicyInformationCollection()
        {
        }

        private static AuditPolicyInformationCollection instance = new AuditPolicyInformationCollection();

        /// <summary>
        /// Must be set on the marshaler instance before native-to-managed conversion, because the
        /// native block carries no item count.
        /// </summary>
        private int policyCount;

        public int PolicyCount
        {
            get
            {
                var ret = this.policyCount;
                return ret;
            }

            set
            {
                this.policyCount = value;
            }
        }

        private List<AUDIT_POLICY_INFORMATION> policies = new List<AUDIT_POLICY_INFORMATION>();

        public static ICustomMarshaler GetInstance(string cookie) => AuditPolicyInformationCollection.GetInstance();

        public static AuditPolicyInformationCollection GetInstance() => AuditPolicyInformationCollection.instance;

        public void Add(AUDIT_POLICY_INFORMATION item)
        {
            var tList = this.policies;
            var item1 = item;
            tList.Add(item1);
        }

        public void Clear() => this.policies.Clear();

        public bool Contains(AUDIT_POLICY_INFORMATION item)
        {
            var tList = this.policies;
            var tValue = item;
            var flag = tList.Contains(tValue);
            return flag;
        }

        public void CopyTo(AUDIT_POLICY_INFORMATION[] array, int arrayIndex)
        {
            var tList = this.policies;
            var array1 = array;
            var index = arrayIndex;
            tList.CopyTo(array1, index);
        }

        public int Count
        {
            get
            {
                var count = this.policies.Count;
                return count;
            }
        }

        public bool IsReadOnly => false;

        public bool Remove(AUDIT_POLICY_INFORMATION item)
        {
            var tList = this.policies;
            var tItem = item;
            var flag = tList.Remove(tItem);
            return flag;
        }

        public IEnumerator<AUDIT_POLICY_INFORMATION> GetEnumerator()
        {
            var enumerator = (IEnumerator<AUDIT_POLICY_INFORMATION>)this.policies.GetEnumerator();
            return enumerator;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            var enumerator = this.GetEnumerator();
            return (IEnumerator)enumerator;
        }

        public void CleanUpManagedData(object ManagedObj)
        {
            (ManagedObj as AuditPolicyInformationCollection).Clear();
        }

        [DllImport("Advapi32", EntryPoint = "AuditFree")]
        private static extern void AuditFree(IntPtr buffer);

        private delegate void NativeCleanupCallback(IntPtr pNativeData);

        /// <summary>
        /// Set by the most recent marshal call and run by CleanUpNativeData. Blocks this class
        /// allocated are freed with FreeHGlobal, and blocks received from native code with
        /// AuditFree. Because the instance is shared, each marshal must be cleaned up before the
        /// next one replaces this field.
        /// </summary>
        private AuditPolicyInformationCollection.NativeCleanupCallback cleanupCallback;

        public void CleanUpNativeData(IntPtr pNativeData)
        {
            var callback = this.cleanupCallback;
            var nativeData = pNativeData;
            callback(nativeData);
        }

        public void CleanUpForeignNativeData(IntPtr pNativeData) => AuditPolicyInformationCollection.AuditFree(pNativeData);

        public void CleanUpOwnNativeData(IntPtr pNativeData, int count) => Marshal.FreeHGlobal(pNativeData);

        /// <summary>
        /// -1 tells the runtime the native size is not fixed.
        /// </summary>
        public int GetNativeDataSize() => -1;

        /// <summary>
        /// Allocates Count times the struct size in one block and writes item i at offset i times
        /// that size. For example, item 2 starts two struct sizes past the start.
        /// </summary>
        public IntPtr MarshalManagedToNative(object ManagedObj)
        {
            var context = new AuditPolicyInformationCollection.MarshalContext();
            context.Owner = this;
            context.ManagedItems = ManagedObj as AuditPolicyInformationCollection;
            IntPtr buffer = Marshal.AllocHGlobal(context.ManagedItems.Count * Marshal.SizeOf(typeof(AUDIT_POLICY_INFORMATION)));
            for (int index = 0; index < context.ManagedItems.Count; index++)
            {
                IntPtr dest = new IntPtr((long)buffer + index * Marshal.SizeOf(typeof(AUDIT_POLICY_INFORMATION)));
                Marshal.StructureToPtr<AUDIT_POLICY_INFORMATION>(context.ManagedItems[index], dest, false);
            }
            // The context keeps the managed list alive so ReleaseBuffer can pass its count when
            // the block is freed.
            this.cleanupCallback = new AuditPolicyInformationCollection.NativeCleanupCallback(context.ReleaseBuffer);
            return buffer;
        }

        /// <summary>
        /// Reads PolicyCount consecutive structs into a new collection, leaving the shared
        /// instance's own list unchanged.
        /// </summary>
        public object MarshalNativeToManaged(IntPtr pNativeData)
        {
            AuditPolicyInformationCollection result = new AuditPolicyInformationCollection();
            int index = 0;
            while (index < this.PolicyCount)
            {
                AUDIT_POLICY_INFORMATION item = Marshal.PtrToStructure(new IntPtr((long)pNativeData + index * Marshal.SizeOf(typeof(AUDIT_POLICY_INFORMATION))), typeof(AUDIT_POLICY_INFORMATION)) as AUDIT_POLICY_INFORMATION;
                result.policies.Add(item);
                ++index;
            }
            // Native-supplied data is released through AuditFree rather than FreeHGlobal.
            this.cleanupCallback = new AuditPolicyInformationCollection.NativeCleanupCallback(this.CleanUpForeignNativeData);
            return (object)result;
        }

        public int IndexOf(AUDIT_POLICY_INFORMATION item)
        {
            var tList = this.policies;
            var tItem = item;
            int index = tList.IndexOf(tItem);
            return index;
        }

        public void Insert(int index, AUDIT_POLICY_INFORMATION item)
        {
            var tList = this.policies;
            int index1 = index;
            var tItem = item;
            tList.Insert(index1, tItem);
        }

        public void RemoveAt(int index)
        {
            var tList = this.policies;
            int index1 = index;
            tList.RemoveAt(index1);
        }

        public AUDIT_POLICY_INFORMATION this[int index]
        {
            get
            {
                var tList = this.policies;
                int index1 = index;
                return tList[index1];
            }
            set
            {
                var tList = this.policies;
                int index1 = index;
                AUDIT_POLICY_INFORMATION itm1 = value;
                tList[index1] = itm1;
            }
        }

        /// <summary>
        /// Captures the owner and source list of one managed-to-native call for the cleanup
        /// delegate.
        /// </summary>
        private sealed class MarshalContext
        {
            public AuditPolicyInformationCollection Owner;
            public AuditPolicyInformationCollection ManagedItems;

            internal void ReleaseBuffer(IntPtr ptr) => this.Owner.CleanUpOwnNativeData(ptr, this.ManagedItems.Count);
        }
    }
}

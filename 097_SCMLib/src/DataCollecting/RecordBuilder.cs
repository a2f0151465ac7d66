/*
 * Builds one text record for a WMI object: an object path made of computer, namespace, class and
 * key properties, followed by named property values. Values are turned into presentation strings
 * when they are added, with arrays joined by ARRAY_SEPARATOR. ToString escapes the path part, then
 * appends each value as #name~value, and adds a leading # when the record is marked failed. A
 * record can be built from a full path string, from separate computer, namespace and class parts,
 * or by explicit conversion from a ManagementBaseObject or EditableManagementObject, which copies
 * every property.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Management;
using System.Text.RegularExpressions;
using System.Collections;
using PrivaLio;

namespace SCMLib.DataCollecting
{
    public class RecordBuilder
    {
        /// <summary>
        /// Holds values already converted by GetPresentationString, except those added through
        /// AddPropertyWithUnescapedValue; AddProperty throws on a duplicate name, while the indexer
        /// overwrites it.
        /// </summary>
        private Dictionary<string, object> _values = new Dictionary<string, object>();
        /// <summary>
        /// Key properties in insertion order; ToString writes the first with "." and the rest with
        /// ",".
        /// </summary>
        private LinkedList<KeyValuePair<string, string>> _keys = new LinkedList<KeyValuePair<string, string>>();
        /// <summary>
        /// When this is set, ToString uses it as the whole path prefix in place of the computer,
        /// namespace and class.
        /// </summary>
        private string _fullpath = null;
        private string _computer = string.Empty;
        private string _namespace = string.Empty;
        private readonly string _classname = string.Empty;
        private bool _failed = false;

        public RecordBuilder(string path)
        {
            _fullpath = path;
            // For \\S1\root\cimv2:Win32_Group.Name="A", the greedy first group gives computer
            // S1\root, namespace cimv2 and class Win32_Group.Name="A"; with no match, all three
            // are empty strings.
            var m = Regex.Match(path, @"\\\\([^\s]+)\\(\S+):(\S+)");
            GroupCollection g = m.Groups;
            _computer  = g[1].Value;
            _namespace = g[2].Value;
            _classname = g[3].Value;
        }

        public RecordBuilder(string computer, string nameSpace, string className, bool isFailed = false)
        {
            _computer = computer;
            _namespace = nameSpace;
            _classname = className;
            IsFailed = isFailed;
        }

        public string ClassName
        {
            get
            {
                return _classname;
            }
        }

        public bool IsFailed
        {
            get { return _failed; }
            set { _failed = value; }
        }

        public IEnumerable<string> Keys { get { return _values.Keys; } }

        public object this[string key]
        {
            get
            {
                return _values[key];
            }
            set
            {
                // The setter stores the converted presentation string, and the getter throws
                // KeyNotFoundException for an unknown key.
                _values[key] = GetPresentationString(value);
            }
        }

        public static explicit operator RecordBuilder(EditableManagementObject obj)
        {
            return ConvertFromManagementBase(obj.ClassPath, obj.ToString(), obj.Properties);
        }

        public static explicit operator RecordBuilder(ManagementBaseObject obj)
        {
            return ConvertFromManagementBase(obj.ClassPath, obj.ToString(), obj.Properties);
        }

        public void AddKeyProperty(string name, string value)
        {
            // A null value is stored as strEmpty.
            _keys.AddLast(new KeyValuePair<string, string>(name, (value!=null? value.ToString() : SCMLib.Properties.TechnicalResources.strEmpty) ));
        }

        public void SetKeyProperty(string name, string value)
        {
            _keys.Clear();
            AddKeyProperty(name, value);
        }

        public void SetKeyProperty(string name, string value, string classPath)
        {
            // Sets only _fullpath and leaves _keys unchanged, so keys added earlier are still
            // appended after it; class C, name N and value V give "C.N=""V""".
            _fullpath = string.Format(@"""{0}.{1}=""""{2}""""""", classPath, name, value);
        }

        public void AddProperty(string name, object value)
        {
            _values.Add(name, GetPresentationString(value));
        }

        public void AddPropertyWithUnescapedValue(string name, object value)
        {
            // Array elements are joined without escaping, and scalars are stored as they are, with
            // no escaping or conversion.
            if (value is Array)
            {
                value = SerializeArray(value as Array);
            }

            _values.Add(name, value);
        }
        
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            string str;

            var enumerator = _keys.GetEnumerator();

            // With _fullpath set, no key has been consumed yet, so the loop below appends even the
            // first key with a comma.
            if (_fullpath != null)
                str = _fullpath;
            else
            {
                // For computer S1, namespace root\cimv2, class Win32_Group and key Name=A, this
                // gives \\S1\root\cimv2:Win32_Group.Name="A".
                str = string.Format(@"\\{0}\{1}:{2}", _computer, _namespace, ClassName);

                if (enumerator.MoveNext())
                    str += string.Format(@".{0}=""{1}""",
                                         enumerator.Current.Key, enumerator.Current.Value);
            }

            while (enumerator.MoveNext())
            {
                str += string.Format(",{0}=\"{1}\"",
                     enumerator.Current.Key, enumerator.Current.Value);
            }

            // Escaping here covers only the path and keys, because the values were escaped when
            // they were stored.
            str = AD_Utils.EscapeString(str, false);

            sb.Append(str);

            foreach (var pair in _values)
            {
                sb.Append('#');
                sb.Append(pair.Key);
                sb.Append('~');
                sb.Append(pair.Value);
            }

            // A leading # marks a failed record.
            if (IsFailed)
                return @"#" + sb.ToString();

            return sb.ToString();
        }

        static string SerializeArray(Array t)
        {
            string retVal = string.Empty;

            foreach (object o in t)
            {
                retVal += o.ToString() +
                    SCMLib.Properties.PresentationResources.ARRAY_SEPARATOR;
            }

            // TrimEnd removes any run of the separator's characters at the end, not just the last
            // separator.
            return retVal.TrimEnd(SCMLib.Properties.PresentationResources.ARRAY_SEPARATOR.ToCharArray());
        }

        static string SerializeArray2(Array t)
        {
            string retVal = string.Empty;

            foreach (var curr in t)
            {
                // Unlike SerializeArray, each element is escaped, and a null element becomes
                // strEmpty.
                retVal += AD_Utils.EscapeString((curr != null ? curr.ToString() : SCMLib.Properties.TechnicalResources.strEmpty), false) +
                    SCMLib.Properties.PresentationResources.ARRAY_SEPARATOR;
            }

            return retVal.TrimEnd(SCMLib.Properties.PresentationResources.ARRAY_SEPARATOR.ToCharArray());
        }

        private static string GetPresentationString(object value)
        {
            if (value is Array)
            {
                return SerializeArray2(value as Array);
            }
            else if (value != null)
            {
                return AD_Utils.EscapeString(value.ToString(), false);
            }
            
            // Null becomes strEmpty.
            return SCMLib.Properties.TechnicalResources.strEmpty;
        }

        private static RecordBuilder ConvertFromManagementBase(ManagementPath classPath, string fullPathRepresenattion, PropertyDataCollection properties)
        {
            //WORKAROUND: Path may be IWbemClassObject. It has "IWbemClassObjectFreeThreaded" as class name

            string classFullPath;
            // The comparison ignores case; the object's own path string is used unless the class
            // is IWbemClassObjectFreeThreaded or the string is null or empty.
            if (string.Compare(classPath.ClassName, @"IWbemClassObjectFreeThreaded", true) != 0 && !string.IsNullOrEmpty(fullPathRepresenattion))
            {
                classFullPath = fullPathRepresenattion;
            }
            else
            {
                // Builds the path from the Name property, for example
                // \\S1\root\cimv2:Win32_Group.Name="A".
                classFullPath = string.Format(@"\\{0}\{1}:{2}.{3}=""{4}""",
                                classPath.Server, classPath.NamespacePath, classPath.ClassName,                    
                                properties[@"Name"].Value);
            }

            // The path constructor parses computer, namespace and class with its regex and keeps
            // the path in _fullpath.
            var res = new RecordBuilder(classFullPath);

            foreach (PropertyData o in properties)
            {
                // Goes through AddProperty, so values are escaped, arrays are joined, and a
                // duplicate property name would throw.
                res.AddProperty(o.Name, o.Value);
            }

            return res;
        }
    }
}

/*
 * Holds one WMI object as a full name plus a case-insensitive map of named properties, parsed from
 * a text line by ReadFromLine. The copy constructor rebuilds each property, and Compare turns an
 * instance into a diff that holds only changed values together with their old ones. The class is
 * marked Serializable so WMIDump can store instances as bytes.
 */
using System;
using System.Collections.Generic;
using SCMLib.Logging;

namespace SCMLib.WMIObjects
{
    [Serializable]
    public class WMIObject
    {
        private string _fullName;
        private Dictionary<string, WMIObjectProperty> _properties = new Dictionary<string, WMIObjectProperty>(StringComparer.OrdinalIgnoreCase);

        public WMIObject() { }

        /// <summary>
        /// Each property goes through WMIObjectProperty's copy constructor, so the copy does not
        /// share property instances with the source.
        /// </summary>
        public WMIObject(WMIObject obj)
        {
            this._fullName = obj._fullName;
            this._properties.Clear();
            foreach (KeyValuePair<string, WMIObjectProperty> p in obj._properties)
            {
                WMIObjectProperty objProp = new WMIObjectProperty(p.Value);
                this._properties.Add(p.Key, objProp);
            }
        }

        public WMIObject(string strObjFullName)
        {
            this._fullName = strObjFullName;
        }

        public string GetStrFullName()
        {
            return _fullName;
        }

        public void SetStrFullName(string strFullName)
        {
            _fullName = strFullName;
        }

        public Dictionary<string, WMIObjectProperty> GetDictProperties()
        {
            return _properties;
        }

        /// <summary>
        /// The first property of a given name wins, ignoring case; later ones with that name are
        /// dropped.
        /// </summary>
        public void AddProperty(WMIObjectProperty objProp)
        {
            if (!_properties.ContainsKey(objProp.GetStrName()))
                _properties.Add(objProp.GetStrName(), objProp);
        }

        public bool ContainsKey(Dictionary<string, WMIObjectProperty> dumpDict, string key)
        {
            return dumpDict.ContainsKey(key);
        }

        public bool ContainsKey(Dictionary<string, WMIObjectProperty> dumpDict, string key, out WMIObjectProperty objProp)
        {
            objProp = null;
            return dumpDict.TryGetValue(key, out objProp);
        }

        /// <summary>
        /// Overwrites this instance's name and properties. For each old property also present in
        /// the new object with a value that differs ignoring case, a copy of the new property
        /// carrying the old value is added; e.g. State Running then Stopped gives State=Stopped
        /// with old value Running. Properties found only in the new object are not reported, and
        /// ones missing from it are traced.
        /// </summary>
        public bool Compare(WMIObject oldObj, WMIObject newObj)
        {
            bool bChanged = false;
            _fullName = oldObj.GetStrFullName();
            _properties.Clear();

            //search for added & modified properties
            foreach (KeyValuePair<string, WMIObjectProperty> entry in oldObj.GetDictProperties())
            {
                WMIObjectProperty oldProperty = entry.Value;
                WMIObjectProperty newProperty = new WMIObjectProperty();
                if (ContainsKey(newObj._properties, entry.Key))
                {
                    if (ContainsKey(newObj._properties, entry.Key, out newProperty))
                        if (!oldProperty.GetStrValue().Equals(newProperty.GetStrValue(), StringComparison.OrdinalIgnoreCase))
                        {
                            string strPropName = oldProperty.GetStrName().ToString();
                            WMIObjectProperty objProp = new WMIObjectProperty(newProperty);
                            objProp.SetStrOldValue(oldProperty.GetStrValue());
                            _properties.Add(objProp.GetStrName(), objProp);
                            bChanged = true;
                        }
                }
                else
                {
                    Tracer.TraceFormatInfo("Could not find {0} property in {1} object", entry.Key, newObj.GetStrFullName());
                }
            }
            return bChanged;
        }

        /// <summary>
        /// Returns null when no property has that name, ignoring case.
        /// </summary>
        public WMIObjectProperty FindPropertyNoCase(String strPropName)
        {
            WMIObjectProperty objProp = new WMIObjectProperty();
            if (this.ContainsKey(this._properties, strPropName, out objProp))
                return objProp;
            return null;
        }

        internal static WMIObject ReadFromLine(string strLine)
        {
            // ObjName1#PropName1~PropValue1#PropName2~PropValue2#PropName3~PropValue3
            // e.g.: Win32_Process.Handle="1"#CommandLine~C:\WINDOWS\System32\dwm.exe#Caption~dwm.exe
            string[] split = strLine.Split("#".ToCharArray());
            if (split.Length == 0)
                return null;
            var wmiObj = new WMIObject(WMIObject.GetWMIObjectNameFromPath(split[0]));
            const char propSep = '~';
            // Pieces with no '~' are skipped, and in a piece with several '~' only the text
            // between the first and second one becomes the value.
            for (int i = 1; i < split.Length; i++)
            {
                string[] pair = split[i].Split(propSep);
                if (pair.Length >= 2)
                {
                    var objProp = new WMIObjectProperty(pair[0], pair[1]);
                    wmiObj.AddProperty(objProp);
                }
            }
            return wmiObj;
        }

        public static string GetWMIObjectNameFromPath(string strPath)
        {
            // Leading backslashes are trimmed so the first backslash found is the one after the
            // first path segment; the cut then removes that index plus Escapes.Group.Length
            // characters.
            strPath = strPath.TrimStart('\\');
            var index = strPath.IndexOf('\\');
            return strPath.Remove(0, index + Escapes.Group.Length);    // root\directory\LDAP:\  =>  CN=...
        }
    }
}

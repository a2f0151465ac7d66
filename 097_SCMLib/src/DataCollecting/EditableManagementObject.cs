/*
 * Wraps a private copy of a WMI management object and lets the caller change the class name it
 * reports without touching that copy. Most members pass straight through to the copy. ClassPath
 * and ClassName instead use a separately held path, and ToString splices that class name into the
 * copy's text form.
 */
using System;
using System.Management;
using System.ComponentModel;
using System.Text.RegularExpressions;


namespace SCMLib.DataCollecting
{
    public class EditableManagementObject
    {
        ManagementObject _managementObject;
        ManagementPath _classPath;
        public EditableManagementObject(ManagementObject obj)
        {
            // Cloning keeps later edits to Path or Site from reaching the caller's object.
            _managementObject = obj.Clone() as ManagementObject;
            _classPath = obj.ClassPath;
        }
        public string ClassName
        {
            get { return _classPath.ClassName; }
            set 
            {
                // The path is rebuilt from the copy's own class path each time, so only the name
                // changes and any earlier rename is discarded.
                _classPath = new ManagementPath(_managementObject.ClassPath.ToString());
                _classPath.ClassName = value;
            }
        }

        public ManagementPath Path
        {
            get { return _managementObject.Path; }
            set { _managementObject.Path = value; }
        }

        public PropertyDataCollection Properties
        {
            get { return _managementObject.Properties; }
        }

        public QualifierDataCollection Qualifiers
        {
            get { return _managementObject.Qualifiers; }
        }

        public ISite Site
        {
            get { return _managementObject.Site; }
            set { _managementObject.Site = value; }
        }

        public ManagementPath ClassPath
        {
            get { return _classPath; }
        }

        public PropertyDataCollection SystemProperties
        {
            get { return _managementObject.SystemProperties; }
        }

        /// <summary>
        /// The new wrapper clones the copy again and starts from the copy's class name, so a
        /// renamed ClassName is not carried over.
        /// </summary>
        public object Clone()
        {
            return new EditableManagementObject(_managementObject);
        }

        protected void Dispose(bool disposing)
        {
            if (disposing)
            {
                _managementObject.Dispose();
            }
        }

        public object this[string key]
        {
            get { return Properties[key].Value; }
        }

        public ManagementScope Scope
        {
            get { return _managementObject.Scope; }
        }


        public override string ToString()
        {
            // Group 1 runs from the start to the last backslash in the leading non-space run,
            // group 2 takes the rest, and the result places ClassName between them; with no match
            // at the start, the text comes back unchanged.
            string pattern = "^(\\\\?\\\\\\S+\\\\)(\\S+)";
            return Regex.Replace(_managementObject.ToString(), pattern,
                    new MatchEvaluator((new Func<Match, string>((match) =>
                    {
                        var clsName = match.Groups[1] != null ? match.Groups[1].ToString() : null;
                        var postPath = match.Groups[2] != null ? match.Groups[2].ToString() : null;
                        return clsName + this.ClassName + postPath;
                    })))
                   );
        }
    }
}

/*
 * Loads a domain policy's security template file (GptTmpl.inf) from a domain controller's sysvol
 * share into memory, lets callers edit it by section and key, and writes it back. The constructors
 * build the file paths from controller, domain and policy id. ReadFile fills a Hashtable that maps
 * section header to a Dictionary of key/value strings, plus two name lists. The edit methods
 * change those structures, and WriteFile writes them as UTF-16 to a temp file beside the target,
 * then copies it over the original. Section lookups are case-insensitive and go through
 * _section_names, so that list and the Hashtable must stay in step. WriteFile refuses to write
 * unless a [Unicode] section exists whose first entry is Unicode=yes.
 */
using System;
using System.Security.Principal;
using System.Web;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.DirectoryServices;
using System.IO;
using System.Text;
using System.Management;
using System.Net.Sockets;
using Microsoft.Win32;
namespace PrivaLio.GPO
{
    /// <summary>
    /// Covers one policy's template. Failures show up as false returns or the Error text, except
    /// ReadFile, which throws, and direct dictionary Add calls, which throw on duplicate keys.
    /// </summary>
    public class PolicyDCTemplateFile
    {
        /// <summary>
        /// Message of the last failure; every public method clears it on entry, and the
        /// constructors clear it through _ClearParameters.
        /// </summary>
        private string _err_msg;
        private string _dc_name;
        private string _domain_name;
        private string _policy_id;
        private string _str_file_path;
        private string _policy_display_name;
        private string _ms_file_name;
        private string _tmp_file_name;
        private string _tmp_file_template;
        /// <summary>
        /// Section headers with their brackets, in the order first read or added; the edit methods
        /// search this list ignoring case to find the stored spelling before they touch
        /// _dic_sections.
        /// </summary>
        private List<string> _section_names;
        /// <summary>
        /// Keys of all sections in one flat list; after ReadFile, and after each rebuild, it holds
        /// one entry per stored key, so a key found in several sections appears several times.
        /// </summary>
        private List<string> _value_names;
        /// <summary>
        /// This flag and the two below it are reset at the start of each ReadFile or WriteFile and
        /// describe only the most recent such call.
        /// </summary>
        private bool _b_write_success;
        private bool _b_read_success;
        private bool _b_exists_file;
        /// <summary>
        /// Maps a bracketed header to the Dictionary&lt;string, string&gt; of its keys. Being a
        /// Hashtable, it compares keys case-sensitively and enumerates in no fixed order, so
        /// WriteFile does not follow the order of _section_names.
        /// </summary>
        private Hashtable _dic_sections;
        private bool _b_init_class = false;
        /// <summary>
        /// Set by ReadFile from the [Unicode] flag; WriteFile checks the flag in the loaded
        /// sections, not this field.
        /// </summary>
        private bool _b_is_unicode = false;
        /// <summary>
        /// If domain, controller or policy id is empty, the object keeps the cleared state: empty
        /// paths and Is_Init_Class false. No method checks that flag. ReadFile on the empty path
        /// finds no file, its access probe fails with an exception that is swallowed, and it ends
        /// by throwing the file-not-found exception.
        /// </summary>
        public PolicyDCTemplateFile(string domain_name, string dc_name, string policy_id, string policy_display_name)
        {
            this._ClearParameters();
            if (string.IsNullOrEmpty(domain_name) || (string.IsNullOrEmpty(dc_name) || string.IsNullOrEmpty(policy_id)))
            {
                this._b_init_class = false;
            }
            else
            {
                // Example: DC01, example.local and {1234} give
                // \\DC01\sysvol\example.local\Policies\{1234}\MACHINE\Microsoft\Windows
                // NT\SecEdit\GptTmpl.inf; the temp path differs only in ending with .temp.
                this._str_file_path = string.Format(this._ms_file_name, (object)dc_name, (object)domain_name, (object)policy_id);
                this._tmp_file_name = string.Format(this._tmp_file_template, (object)dc_name, (object)domain_name, (object)policy_id);
                this._dc_name = dc_name;
                this._policy_id = policy_id;
                this._policy_display_name = policy_display_name;
                this._domain_name = domain_name;
                this._b_init_class = true;
            }
        }
        /// <summary>
        /// Same as the four-argument constructor, except that the display name is left empty.
        /// </summary>
        public PolicyDCTemplateFile(string domain_name, string dc_name, string policy_id)
        {
            this._ClearParameters();
            if (string.IsNullOrEmpty(domain_name) || (string.IsNullOrEmpty(dc_name) || string.IsNullOrEmpty(policy_id)))
            {
                this._b_init_class = false;
            }
            else
            {
                this._str_file_path = string.Format(this._ms_file_name, (object)dc_name, (object)domain_name, (object)policy_id);
                this._tmp_file_name = string.Format(this._tmp_file_template, (object)dc_name, (object)domain_name, (object)policy_id);
                this._dc_name = dc_name;
                this._policy_id = policy_id;
                this._policy_display_name = "";
                this._domain_name = domain_name;
                this._b_init_class = true;
            }
        }
        public bool Is_Unicode
        {
            get
            {
                return this._b_is_unicode;
            }
        }
        public bool Is_Init_Class
        {
            get
            {
                return this._b_init_class;
            }
        }
        /// <summary>
        /// Setting this points ReadFile and WriteFile at another file, but WriteFile still stages
        /// its output in the temp path built by the constructor.
        /// </summary>
        public string DC_Path_To_File
        {
            get
            {
                return this._str_file_path;
            }
            set
            {
                this._str_file_path = value;
            }
        }
        public string DC_Policy_ID
        {
            get
            {
                return this._policy_id;
            }
            set
            {
                this._policy_id = value;
            }
        }
        public string Policy_Display_Name
        {
            get
            {
                return this._policy_display_name;
            }
            set
            {
                this._policy_display_name = value;
            }
        }
        public string DC_Name
        {
            get
            {
                return this._dc_name;
            }
            set
            {
                this._dc_name = value;
            }
        }
        public string Domain_Name
        {
            get
            {
                return this._domain_name;
            }
            set
            {
                this._domain_name = value;
            }
        }
        public bool Write_Success
        {
            get
            {
                return this._b_write_success;
            }
        }
        public bool Read_Success
        {
            get
            {
                return this._b_read_success;
            }
        }
        public bool Exists_File
        {
            get
            {
                return this._b_exists_file;
            }
        }
        public string Error
        {
            get
            {
                return this._err_msg;
            }
        }
        /// <summary>
        /// Hands out the live table. Assigning a new one updates neither _section_names nor
        /// _value_names, so the name-based methods keep searching the old names.
        /// </summary>
        public Hashtable Sections
        {
            get
            {
                return this._dic_sections;
            }
            set
            {
                this._dic_sections = value;
            }
        }
        /// <summary>
        /// ToArray builds a new array on every call, so changing the result does not affect this
        /// object.
        /// </summary>
        public string[] Get_All_Section_Names
        {
            get
            {
                return this._section_names.ToArray();
            }
        }
        public string[] Get_All_Value_Names
        {
            get
            {
                return this._value_names.ToArray();
            }
        }
        /// <summary>
        /// Besides clearing state, this is the only place the two path templates are set, with {0}
        /// for controller, {1} for domain and {2} for policy id; the constructors call it first so
        /// string.Format has templates to fill.
        /// </summary>
        private void _ClearParameters()
        {
            this._err_msg = string.Empty;
            this._dc_name = string.Empty;
            this._domain_name = string.Empty;
            this._policy_id = string.Empty;
            this._policy_display_name = string.Empty;
            this._str_file_path = string.Empty;
            this._tmp_file_name = string.Empty;
            this._ms_file_name = "\\\\{0}\\sysvol\\{1}\\Policies\\{2}\\MACHINE\\Microsoft\\Windows NT\\SecEdit\\GptTmpl.inf";
            this._tmp_file_template = "\\\\{0}\\sysvol\\{1}\\Policies\\{2}\\MACHINE\\Microsoft\\Windows NT\\SecEdit\\GptTmpl.temp";
            this._b_exists_file = false;
            this._b_read_success = false;
            this._b_write_success = false;
            this._b_init_class = false;
            this._b_is_unicode = false;
            this._section_names = new List<string>();
            this._value_names = new List<string>();
            this._dic_sections = new Hashtable();
        }
        /// <summary>
        /// Works in two passes: the first only confirms a [Unicode] header followed by a yes flag,
        /// and the second parses sections and keys. The table and both lists are cleared first, so
        /// after a failed read they stay empty.
        /// </summary>
        public void ReadFile()
        {
            this._err_msg = string.Empty;
            this._b_read_success = false;
            this._b_exists_file = false;
            this._dic_sections.Clear();
            this._value_names.Clear();
            this._section_names.Clear();
            if (string.IsNullOrEmpty(this._str_file_path))
            {
                this._str_file_path = string.Empty;
            }
            // An empty path also takes the else branch, because File.Exists is false for it.
            if (System.IO.File.Exists(this._str_file_path))
            {
                this._b_exists_file = true;
                System.IO.FileInfo file_info = new System.IO.FileInfo(this._str_file_path);
                System.IO.StreamReader reader = file_info.OpenText();
                string str_data;
                string[] upars;
                string str_version = "[Unicode]";
                string str_uturep = string.Empty;
                bool b_is_uturep = false;
                while (!reader.EndOfStream)
                {
                    // The header test compares the trimmed line ignoring case. The loop stops at
                    // the first [Unicode] header whatever follows it; a file without that header
                    // runs to the end with the flag still false.
                    if (reader.ReadLine().Trim().ToLower() == str_version.ToLower())
                    {
                        b_is_uturep = true;
                        // Only the line right after the header is examined. Replace is
                        // case-sensitive, so a line such as unicode=yes keeps its prefix and fails
                        // the StartsWith test.
                        str_uturep = reader.ReadLine().Trim();
                        str_uturep = str_uturep.Replace("Unicode=", string.Empty);
                        if (str_uturep.StartsWith("yes", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // The flag is accepted only when the remaining text, lowercased and
                            // without spaces, is exactly "yes", as in "Unicode=yes".
                            str_uturep = str_uturep.ToLower().Replace(" ", string.Empty);
                            if (str_uturep == "yes")
                            {
                                break;
                            }
                            b_is_uturep = false;
                            break;
                        }
                        b_is_uturep = false;
                        break;
                    }
                }
                reader.Close();
                // Reopening restarts at the first line, because the first pass stopped partway
                // through the file.
                reader = file_info.OpenText();
                if (b_is_uturep)
                {
                    this._b_is_unicode = true;
                    string section_name = string.Empty;
                    while (!reader.EndOfStream)
                    {
                        str_data = reader.ReadLine().Trim();
                        if (!string.IsNullOrEmpty(str_data))
                        {
                            // A line counts as a header only when it both starts with [ and ends
                            // with ]; a header seen again reuses the first one's dictionary, so
                            // its keys merge.
                            if (str_data.StartsWith("[") && str_data.EndsWith("]"))
                            {
                                section_name = str_data;
                                if (!this._dic_sections.ContainsKey((object)section_name))
                                {
                                    this._dic_sections.Add((object)section_name, (object)new Dictionary<string, string>());
                                    this._section_names.Add(section_name);
                                }
                            }
                            else if (!string.IsNullOrEmpty(section_name))
                            {
                                if (!this._dic_sections.ContainsKey((object)section_name))
                                {
                                    this._dic_sections.Add((object)section_name, (object)new Dictionary<string, string>());
                                    this._section_names.Add(section_name);
                                }
                                // Reached only after a header has been seen, so text before the
                                // first header is dropped. Example: "MinimumPasswordAge = 1"
                                // becomes key MinimumPasswordAge with value 1; for a=b=c only b is
                                // kept as the value.
                                upars = str_data.Split('=');
                                for (int i = 0; i < upars.Length; i++)
                                    upars[i] = upars[i].Trim();
                                // A line without '=' is stored as a key with an empty value. A key
                                // repeated within one section makes Dictionary.Add throw
                                // ArgumentException out of ReadFile.
                                if (upars.Length > 1)
                                {
                                    ((Dictionary<string, string>)this._dic_sections[(object)section_name]).Add(upars[0], upars[1]);
                                    this._value_names.Add(upars[0]);
                                }
                                else
                                {
                                    ((Dictionary<string, string>)this._dic_sections[(object)section_name]).Add(upars[0], string.Empty);
                                    this._value_names.Add(upars[0]);
                                }
                            }
                        }
                    }
                    this._b_read_success = true;
                    reader.Close();
                }
                else
                {
                    // A missing or non-yes flag marks the read as failed and throws with the same
                    // message that Error keeps.
                    this._b_read_success = false;
                    this._b_is_unicode = false;
                    this._err_msg = string.Format("Could not read unicode flag from file {0}", (object)this._str_file_path);
                    throw new Exception(this._err_msg);
                }
            }
            else
            {
                this._b_read_success = false;
                this._b_exists_file = false;
                // The access-control probe tells causes apart: an access denial or a missing file
                // rethrows that exception. Any other probe failure, or a probe that succeeds,
                // falls through to the generic exception below.
                try
                {
                    System.IO.File.GetAccessControl(this._str_file_path);
                }
                catch (UnauthorizedAccessException ex)
                {
                    throw ex;
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    throw ex;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                }
                catch (Exception)
                {
                }
                this._err_msg = "File does not exists " + this._str_file_path;
                throw new Exception(this._err_msg);
            }
        }
        /// <summary>
        /// Returns quietly when nothing is loaded. Unlike ReadFile, it does not throw for a missing
        /// file or a bad flag; it leaves Write_Success false and puts a message in Error.
        /// Exceptions from the file operations themselves are not caught.
        /// </summary>
        public void WriteFile()
        {
            this._err_msg = string.Empty;
            this._b_write_success = false;
            this._b_exists_file = false;
            if (this._dic_sections == null)
            {
                this._b_write_success = false;
                return;
            }
            else if (this._dic_sections.Count == 0)
            {
                this._b_write_success = false;
                return;
            }
            else if (string.IsNullOrEmpty(this._str_file_path))
            {
                this._str_file_path = string.Empty;
            }
            if (System.IO.File.Exists(this._str_file_path))
            {
                this._b_exists_file = true;
                // A temp file left over from an earlier run is deleted before writing.
                System.IO.FileInfo tmp_file_info = new System.IO.FileInfo(this._tmp_file_name);
                if (tmp_file_info.Exists)
                    tmp_file_info.Delete();
                StringBuilder sb = new StringBuilder();
                bool b_find = false;
                string str_section_name = "[Unicode]";
                string line;
                // Finds the [Unicode] section ignoring case and keeps its stored spelling. Only
                // its first entry is checked: it must be the key Unicode with the value yes, in
                // any case, or the write is cancelled. An empty [Unicode] dictionary skips the
                // inner loop and leaves b_find false.
                foreach (DictionaryEntry item in this._dic_sections)
                {
                    if (string.Compare(item.Key.ToString(), str_section_name, true) == 0)
                    {
                        str_section_name = item.Key.ToString();
                        foreach (KeyValuePair<string, string> p in (Dictionary<string, string>)item.Value)
                        {
                            if (string.Compare(p.Key, "Unicode", true) == 0)
                            {
                                if (string.Compare(p.Value, "yes", true) == 0)
                                {
                                    b_find = true;
                                    break;
                                }
                                this._b_write_success = false;
                                this._err_msg = string.Format("Write file could not find Unicode flag in section [Unicode].\n Writing canceled.", new object[0]);
                                return;
                            }
                            this._b_write_success = false;
                            this._err_msg = string.Format("Write file could not find Unicode flag in section [Unicode].\n Writing canceled.", new object[0]);
                            return;
                        }
                        break;
                    }
                }
                if (b_find)
                {
                    // The [Unicode] section is always written first. GetSectionValues returns the
                    // same dictionary checked above, and entries with empty keys are skipped.
                    Dictionary<string, string> ht_vals = this.GetSectionValues(str_section_name);
                    sb.Append(str_section_name + Environment.NewLine);
                    foreach (KeyValuePair<string, string> p in ht_vals)
                    {
                        if (!string.IsNullOrEmpty(p.Key))
                        {
                            sb.Append(p.Key + "=" + p.Value + Environment.NewLine);
                        }
                    }
                    // The other sections follow in Hashtable order. A section with no non-empty
                    // keys builds only its header line, which equals orig_line, so it is left out
                    // of the output.
                    foreach (DictionaryEntry item in this._dic_sections)
                    {
                        if (string.Compare(item.Key.ToString(), str_section_name, true) != 0)
                        {
                            line = item.Key.ToString() + Environment.NewLine;
                            string orig_line = item.Key.ToString() + Environment.NewLine;
                            foreach (KeyValuePair<string, string> p in (Dictionary<string, string>)item.Value)
                            {
                                if (!string.IsNullOrEmpty(p.Key))
                                {
                                    line = line + p.Key;
                                    if (item.Key.ToString() != "[Unicode]")
                                    {
                                        line = line + "=" + p.Value;
                                    }
                                    line = line + Environment.NewLine;
                                }
                            }
                            if (string.Compare(orig_line, line, true) != 0)
                            {
                                sb.Append(line);
                            }
                        }
                    }
                    // Encoding.Unicode writes UTF-16 little-endian with a byte order mark. The
                    // content goes to the temp file first, is copied over the target with
                    // overwrite, and the temp file is then deleted.
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(this._tmp_file_name, false, System.Text.Encoding.Unicode);
                    writer.Write(sb);
                    writer.Close();
                    tmp_file_info.CopyTo(this._str_file_path, true);
                    tmp_file_info.Delete();
                    this._b_write_success = true;
                }
                else
                {
                    this._b_write_success = false;
                    this._err_msg = string.Format("Write file could not find Unicode flag in section [Unicode].\n Writing canceled.", new object[0]);
                }
            }
            else
            {
                this._b_write_success = false;
                this._b_exists_file = false;
                this._err_msg = "File does not exists " + this._str_file_path;
            }
        }
        /// <summary>
        /// Accepts a name with or without brackets: "System Access" becomes "[System Access]",
        /// while a name with only one bracket is used unchanged. Returns the stored dictionary
        /// itself, so a caller's changes to it change this object's data; returns null when the
        /// name is empty or not found.
        /// </summary>
        public Dictionary<string, string> GetSectionValues(string section_name)
        {
            this._err_msg = string.Empty;
            if (!string.IsNullOrEmpty(section_name))
            {
                if (!section_name.StartsWith("[") && !section_name.EndsWith("]"))
                {
                    section_name = "[" + section_name + "]";
                }
                string section = string.Empty;
                foreach (string item in this._section_names)
                {
                    if (item.ToLower() == section_name.ToLower())
                    {
                        section = item;
                        break;
                    }
                }
                if (!string.IsNullOrEmpty(section))
                {
                    if (this._section_names.Contains(section))
                    {
                        return (Dictionary<string, string>)this._dic_sections[(object)section];
                    }
                    return (Dictionary<string, string>)(null);
                }
                return (Dictionary<string, string>)(null);
            }
            return (Dictionary<string, string>)(null);
        }
        /// <summary>
        /// Replaces an existing section's dictionary with a new one holding the non-empty keys of
        /// values, then rebuilds _value_names from every section. It never creates a section: it
        /// returns false and leaves the section untouched when values is empty, every key is empty,
        /// or no section matches.
        /// </summary>
        public bool SetSectionValues(string section_name, Dictionary<string, string> values)
        {
            this._err_msg = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(section_name) || values == null)
                {
                    return false;
                }
                if (values.Count > 0)
                {
                    if (!section_name.StartsWith("[") && !section_name.EndsWith("]"))
                    {
                        section_name = "[" + section_name + "]";
                    }
                    string section = string.Empty;
                    foreach (string item in this._section_names)
                    {

                        if (item.ToLower() == section_name.ToLower())
                        {
                            section = item;
                            break;
                        }
                    }
                    if (!string.IsNullOrEmpty(section))
                    {
                        Dictionary<string, string> ht_new_vals = new Dictionary<string, string>();
                        foreach (KeyValuePair<string, string> p in values)
                        {
                            if (!string.IsNullOrEmpty(p.Key))
                            {
                                ht_new_vals.Add(p.Key, p.Value);
                            }
                        }
                        if (ht_new_vals.Count > 0)
                        {
                            this._dic_sections[(object)section] = (object)ht_new_vals;
                        }
                        else
                        {
                            return false;
                        }
                        List<string> vn = new List<string>();
                        foreach (DictionaryEntry item in this._dic_sections)
                        {
                            foreach (KeyValuePair<string, string> p in (Dictionary<string, string>)item.Value)
                            {
                                vn.Add(p.Key);
                            }
                        }
                        this._value_names.Clear();
                        this._value_names.AddRange((IEnumerable<string>)vn);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch (Exception ex)
            {
                // Any exception raised during the replacement is turned into a false return plus
                // an Error message.
                this._err_msg = "Error while trying to SetSectionValues. Returned error: " + ex.Message;
                return false;
            }
        }
        /// <summary>
        /// Adds one key to an existing section. A key that is already present makes Dictionary.Add
        /// throw ArgumentException, which is not caught here; SetValue overwrites instead. The key
        /// joins _value_names only if no section has already added it.
        /// </summary>
        public bool AddSectionValue(string section_name, KeyValuePair<string, string> value)
        {
            this._err_msg = string.Empty;
            if (string.IsNullOrEmpty(section_name) || string.IsNullOrEmpty(value.Key))
            {
                return false;
            }
            if (!section_name.StartsWith("[") && !section_name.EndsWith("]"))
            {
                section_name = "[" + section_name + "]";
            }
            string section = string.Empty;
            foreach (string item in this._section_names)
            {
                if (item.ToLower() == section_name.ToLower())
                {
                    section = item;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(section))
            {
                if (this._dic_sections.ContainsKey((object)section))
                {
                    ((Dictionary<string, string>)this._dic_sections[(object)section]).Add(value.Key, value.Value);
                    if (!this._value_names.Contains(value.Key))
                    {
                        this._value_names.Add(value.Key);
                    }
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Creates a new section. Returns false when a section of that name exists in any letter
        /// case, when values is empty, or when every key is empty. The new header goes to the end
        /// of _section_names, and _value_names is rebuilt from all sections.
        /// </summary>
        public bool AddSectionWithValues(string section_name, Dictionary<string, string> values)
        {
            this._err_msg = string.Empty;
            if (string.IsNullOrEmpty(section_name) || values == null)
            {
                return false;
            }
            if (!section_name.StartsWith("[") && !section_name.EndsWith("]"))
            {
                section_name = "[" + section_name + "]";
            }
            Dictionary<string, string> ht_section = new Dictionary<string, string>();
            string key = string.Empty;
            foreach (string item in this._section_names)
            {
                if (item.ToLower() == section_name.ToLower())
                {
                    key = item;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(key))
            {
                return false;
            }
            if (values.Count == 0)
            {
                return false;
            }
            ht_section = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> p in values)
            {
                if (!string.IsNullOrEmpty(p.Key))
                {
                    ht_section.Add(p.Key, p.Value);
                }
            }
            if (ht_section.Count > 0)
            {
                this._dic_sections.Add((object)section_name, (object)new Dictionary<string, string>());
                this._dic_sections[(object)section_name] = (object)ht_section;
            }
            else
            {
                return false;
            }
            this._section_names.Add(section_name);
            List<string> vn = new List<string>();
            foreach (DictionaryEntry item in this._dic_sections)
            {
                foreach (KeyValuePair<string, string> p in (Dictionary<string, string>)item.Value)
                {
                    vn.Add(p.Key);
                }
            }
            this._value_names.Clear();
            this._value_names.AddRange((IEnumerable<string>)vn);
            return true;
        }
        /// <summary>
        /// Removes one key, matching the section name ignoring case and the key exactly. A null
        /// value_name returns false before any lookup.
        /// </summary>
        public bool DeleteSectionValue(string section_name, string value_name)
        {
            this._err_msg = string.Empty;
            if (string.IsNullOrEmpty(section_name) || string.IsNullOrEmpty(value_name))
            {
                return false;
            }
            if (!section_name.StartsWith("[") && !section_name.EndsWith("]"))
            {
                section_name = "[" + section_name + "]";
            }
            string section = string.Empty;
            foreach (string item in this._section_names)
            {
                if (item.ToLower() == section_name.ToLower())
                {
                    section = item;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(section))
            {
                if (this._section_names.Contains(section))
                {
                    // ht_vals is the live dictionary, so Remove takes effect at once.
                    // SetSectionValues then stores a copy and rebuilds _value_names. When the
                    // removed key was the last one, that call returns false, the result is
                    // ignored, and the section keeps an empty dictionary, which WriteFile leaves
                    // out.
                    Dictionary<string, string> ht_vals = this.GetSectionValues(section);
                    if (ht_vals.ContainsKey(value_name))
                    {
                        ht_vals.Remove(value_name);
                        this._value_names.Remove(value_name);
                        this.SetSectionValues(section, ht_vals);
                        return true;
                    }
                    return false;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Removes the section from both the table and the name list, then rebuilds _value_names
        /// from the sections that remain.
        /// </summary>
        public bool DeleteSection(string section_name)
        {
            this._err_msg = string.Empty;
            if (string.IsNullOrEmpty(section_name))
            {
                return false;
            }
            if (!section_name.StartsWith("[") && !section_name.EndsWith("]"))
            {
                section_name = "[" + section_name + "]";
            }
            string section = string.Empty;
            foreach (string item in this._section_names)
            {
                if (item.ToLower() == section_name.ToLower())
                {
                    section = item;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(section))
            {
                if (this._section_names.Contains(section))
                {
                    if (this._dic_sections.ContainsKey((object)section))
                    {
                        this._dic_sections.Remove((object)section);
                        List<string> vn = new List<string>();
                        foreach (DictionaryEntry item in this._dic_sections)
                        {
                            foreach (KeyValuePair<string, string> p in (Dictionary<string, string>)item.Value)
                            {
                                vn.Add(p.Key);
                            }
                        }
                        this._value_names.Clear();
                        this._value_names.AddRange((IEnumerable<string>)vn);
                    }
                    this._section_names.Remove(section);
                    return true;
                }
                return false;
            }
            return false;
        }
        /// <summary>
        /// Returns default_value when the section or the key is missing. The key match is exact and
        /// case-sensitive, unlike the section match. A null section_name throws at the bracket
        /// check, and a null value_name makes ContainsKey throw.
        /// </summary>
        public string GetValue(string section_name, string value_name, string default_value)
        {
            this._err_msg = string.Empty;
            if (!section_name.StartsWith("["))
            {
                if (!section_name.EndsWith("]"))
                {
                    section_name = "[" + section_name + "]";
                }
            }
            string section = string.Empty;
            foreach (string item in this._section_names)
            {
                if (item.ToLower() == section_name.ToLower())
                {
                    section = item;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(section))
            {
                if (this._section_names.Contains(section))
                {
                    Dictionary<string, string> values = this.GetSectionValues(section);
                    if (values.ContainsKey(value_name))
                    {
                        return values[value_name];
                    }
                    return default_value;
                }
                return default_value;
            }
            return default_value;
        }
        /// <summary>
        /// Updates or adds a key, and creates the section when none matches. Example:
        /// SetValue("System Access", "MinimumPasswordLength", "8") on a file without that section
        /// goes to AddSectionWithValues, which appends [System Access] to the names.
        /// </summary>
        public bool SetValue(string section_name, string value_name, string value)
        {
            this._err_msg = string.Empty;
            if (!section_name.StartsWith("["))
            {
                if (!section_name.EndsWith("]"))
                {
                    section_name = "[" + section_name + "]";
                }
            }
            Dictionary<string, string> ht_values;
            string section = string.Empty;
            foreach (string item in this._section_names)
            {
                if (item.ToLower() == section_name.ToLower())
                {
                    section = item;
                    break;
                }
            }
            if (!string.IsNullOrEmpty(section))
            {
                if (this._section_names.Contains(section))
                {
                    // The change is made in the live dictionary first. SetSectionValues then
                    // stores a copy without empty keys, so a value set under an empty name is
                    // dropped there.
                    ht_values = this.GetSectionValues(section);
                    if (ht_values != null)
                    {
                        if (ht_values.ContainsKey(value_name))
                        {
                            ht_values[value_name] = value;
                            return this.SetSectionValues(section, ht_values);
                        }
                        ht_values.Add(value_name, value);
                        // section_name matches section ignoring case, and SetSectionValues
                        // searches the same way, so both calls reach the same stored section.
                        return this.SetSectionValues(section_name, ht_values);
                    }
                    return false;
                }
                ht_values = new Dictionary<string, string>();
                ht_values.Add(value_name, value);
                return this.AddSectionWithValues(section_name, ht_values);
            }
            else
            {
                ht_values = new Dictionary<string, string>();
                ht_values.Add(value_name, value);
                return this.AddSectionWithValues(section_name, ht_values);
            }
        }
    }
}

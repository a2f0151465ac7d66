/*
 * Wraps an IniFile for a GPT INI file, and every property reads or writes one key in a single
 * section. Extension lists are stored as one string: GetExtensions pulls GUIDs out of it with
 * regular expressions, and SetExtensions formats it back. One integer version holds the computer
 * part in its low 16 bits and the user part in its high 16 bits. Reads pass on IniFile's
 * exceptions for a missing section or key, and int.Parse throws on a non-numeric value.
 */
namespace LocalPolicyEditor
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;

    internal class GptFile
    {
        private IniFile gpt;

        public GptFile(string p)
        {
            this.gpt = new IniFile(p);
        }

        public ICollection<GpExtension> UserExtensionNames
        {
            get { return GetExtensions(ResourceStringCache.LookupString(-1028959409)); }
            set { SetExtensions(ResourceStringCache.LookupString(-1028959409), value); }
        }

        public ICollection<GpExtension> ComputerExtensionNames
        {
            get { return GetExtensions(ResourceStringCache.LookupString(-1028959389)); }
            set { SetExtensions(ResourceStringCache.LookupString(-1028959389), value); }
        }

        /// <summary>
        /// Each outer regex match supplies group 1, which is scanned case-insensitively for GUIDs.
        /// The first GUID becomes the CSE id and the rest become MMC ids, in the order they appear.
        /// </summary>
        private ICollection<GpExtension> GetExtensions(string p)
        {
            var extensions = new Collection<GpExtension>();
            foreach (Match extensionMatch in
                Regex.Matches(gpt.ReadString(ResourceStringCache.LookupString(-1028959484), p), ResourceStringCache.LookupString(-1028959434)))
            {
                List<Guid> guids = new List<Guid>();
                foreach (Match guidMatch in
                    Regex.Matches(extensionMatch.Groups[1].Value, ResourceStringCache.LookupString(-1028959456), RegexOptions.IgnoreCase))
                {
                    guids.Add(new Guid(guidMatch.Groups[0].Value));
                }
                // A match that contains no GUID is dropped rather than producing an empty
                // extension.
                if (guids.Count > 0)
                {
                    GpExtension gp = new GpExtension(guids[0]);
                    guids.RemoveAt(0);
                    foreach (Guid g in guids)
                    {
                        gp.AddMmcId(g);
                    }

                    extensions.Add(gp);
                }
            }

            return extensions;
        }

        /// <summary>
        /// Rewrites the whole value. An empty collection writes an empty string and does not remove
        /// the key.
        /// </summary>
        private void SetExtensions(string p, ICollection<GpExtension> extensions)
        {
            StringBuilder extensionNames = new StringBuilder();
            foreach (GpExtension ext in extensions)
            {
                List<string> mmcIDs = new List<string>();
                foreach (Guid g in ext.MmcIdList)
                {
                    mmcIDs.Add(g.ToString());
                }

                extensionNames.Append(String.Format(
                                      ResourceStringCache.LookupString(-1028959289),
                                      ext.CseId,
                                      String.Join(ResourceStringCache.LookupString(-1028959248), mmcIDs.ToArray())));
            }

            gpt.WriteString(ResourceStringCache.LookupString(-1028959484), p, extensionNames.ToString());
        }

        public GpDisabledOptions Options
        {
            get { return (GpDisabledOptions)int.Parse(gpt.ReadString(ResourceStringCache.LookupString(-1028959484), ResourceStringCache.LookupString(-1028959257))); }
            // Written as an invariant-culture decimal so that int.Parse in the getter reads it
            // back.
            set { gpt.WriteString(ResourceStringCache.LookupString(-1028959484), ResourceStringCache.LookupString(-1028959257), ((int)value).ToString(CultureInfo.InvariantCulture)); }
        }

        public int AllSettingsVersion
        {
            get { return this.ComponentsVersion; }
            set { this.ComponentsVersion = value; }
        }

        /// <summary>
        /// For example, with stored 0x00030007 the getter returns 7, and setting 8 stores
        /// 0x00030000 + 8 = 0x00030008. A value above 0xFFFF is not masked and carries into the
        /// user half.
        /// </summary>
        public int ComputerSettingsVersion
        {
            get { return (ComponentsVersion & 0xFFFF); }
            set { this.ComponentsVersion = (int)(ComponentsVersion & 0xFFFF0000) + value; }
        }

        public int UserSettingsVersion
        {
            // Uses an arithmetic shift, so a negative stored value gives a negative user part.
            get { return (ComponentsVersion >> 16); }
            set { this.ComponentsVersion = (ComponentsVersion & 0xFFFF) + (value << 16); }
        }

        /// <summary>
        /// The backing entry for all three version properties. Each access re-reads or rewrites the
        /// file.
        /// </summary>
        private int ComponentsVersion
        {
            get { return int.Parse(this.gpt.ReadString(ResourceStringCache.LookupString(-1028959484), ResourceStringCache.LookupString(-1028959255))); }
            set { this.gpt.WriteString(ResourceStringCache.LookupString(-1028959484), ResourceStringCache.LookupString(-1028959255), value.ToString(CultureInfo.InvariantCulture)); }
        }
    }
}

/*
 * Writes advanced audit subcategory settings into policy files on disk instead of applying them to
 * the running system. It merges the requested settings into an audit CSV file, then updates the
 * GPT INI file in the same folder. Both paths come from _server: null selects a local base path
 * with environment variables expanded, otherwise the server name is formatted into a base path,
 * and the folder name from GetBaseGPOFolderCase is appended. The public params overload builds a
 * dictionary and hands it to the protected overload, which runs the file steps in a fixed order.
 * Reading settings back is not supported.
 */
namespace LocalPolicyEditor
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;

    public class CsvPolicy : IGranularPolicy
    {
        /// <summary>
        /// Both file names come from the resource cache, and both files live in the same folder
        /// built by GetBaseGPOPath and GetBaseGPOFolderCase.
        /// </summary>
        private static readonly string AuditCsvFileName = ResourceStringCache.LookupString(-1028952510);

        private static readonly string GptTmplFileName = ResourceStringCache.LookupString(-1028952573);

        /// <summary>
        /// Parsed once when the type is initialized. Any entry that is not a valid GUID string
        /// makes new Guid throw, and that surfaces as a TypeInitializationException the first time
        /// CsvPolicy is used.
        /// </summary>
        private static readonly Guid[] AuditSubcategories =
        {
            new Guid(ResourceStringCache.LookupString(-1028952519)),
            new Guid(ResourceStringCache.LookupString(-1028952372)),
            new Guid(ResourceStringCache.LookupString(-1028952417)),
            new Guid(ResourceStringCache.LookupString(-1028952414)),
            new Guid(ResourceStringCache.LookupString(-1028952715)),
            new Guid(ResourceStringCache.LookupString(-1028952808)),
            new Guid(ResourceStringCache.LookupString(-1028952789)),
            new Guid(ResourceStringCache.LookupString(-1028952578)),
            new Guid(ResourceStringCache.LookupString(-1028952703)),
            new Guid(ResourceStringCache.LookupString(-1028953004)),
            new Guid(ResourceStringCache.LookupString(-1028952985)),
            new Guid(ResourceStringCache.LookupString(-1028953078)),
            new Guid(ResourceStringCache.LookupString(-1028952867)),
            new Guid(ResourceStringCache.LookupString(-1028952864)),
            new Guid(ResourceStringCache.LookupString(-1028952909)),
            new Guid(ResourceStringCache.LookupString(-1028953274)),
            new Guid(ResourceStringCache.LookupString(-1028953239)),
            new Guid(ResourceStringCache.LookupString(-1028953284)),
            new Guid(ResourceStringCache.LookupString(-1028953137)),
            new Guid(ResourceStringCache.LookupString(-1028953198)),
            new Guid(ResourceStringCache.LookupString(-1028953179)),
            new Guid(ResourceStringCache.LookupString(-1028953528)),
            new Guid(ResourceStringCache.LookupString(-1028953573)),
            new Guid(ResourceStringCache.LookupString(-1028953554)),
            new Guid(ResourceStringCache.LookupString(-1028953359)),
            new Guid(ResourceStringCache.LookupString(-1028953468)),
            new Guid(ResourceStringCache.LookupString(-1028953769)),
            new Guid(ResourceStringCache.LookupString(-1028953734)),
            new Guid(ResourceStringCache.LookupString(-1028953843)),
            new Guid(ResourceStringCache.LookupString(-1028953648)),
            new Guid(ResourceStringCache.LookupString(-1028953629)),
            new Guid(ResourceStringCache.LookupString(-1028953674)),
            new Guid(ResourceStringCache.LookupString(-1028954023)),
            new Guid(ResourceStringCache.LookupString(-1028954004)),
            new Guid(ResourceStringCache.LookupString(-1028954049)),
            new Guid(ResourceStringCache.LookupString(-1028953918)),
            new Guid(ResourceStringCache.LookupString(-1028953963)),
            new Guid(ResourceStringCache.LookupString(-1028953928)),
            new Guid(ResourceStringCache.LookupString(-1028958389)),
            new Guid(ResourceStringCache.LookupString(-1028958434)),
            new Guid(ResourceStringCache.LookupString(-1028958431)),
            new Guid(ResourceStringCache.LookupString(-1028958220)),
            new Guid(ResourceStringCache.LookupString(-1028958329)),
            new Guid(ResourceStringCache.LookupString(-1028958294)),
            new Guid(ResourceStringCache.LookupString(-1028958595)),
            new Guid(ResourceStringCache.LookupString(-1028958720)),
            new Guid(ResourceStringCache.LookupString(-1028958509)),
            new Guid(ResourceStringCache.LookupString(-1028958490)),
            new Guid(ResourceStringCache.LookupString(-1028958583)),
            new Guid(ResourceStringCache.LookupString(-1028958884)),
            new Guid(ResourceStringCache.LookupString(-1028958865)),
            new Guid(ResourceStringCache.LookupString(-1028958926)),
            new Guid(ResourceStringCache.LookupString(-1028958779)),
            new Guid(ResourceStringCache.LookupString(-1028958744)),
            new Guid(ResourceStringCache.LookupString(-1028958789)),
            new Guid(ResourceStringCache.LookupString(-1028959154))
        };

        /// <summary>
        /// Null means the local machine, and it also switches GetBaseGPOFolderCase into the mode
        /// where the alternate folder name can be chosen.
        /// </summary>
        private string _server;

        public CsvPolicy(string srv)
        {
            this._server = srv;
        }

        #region IGranularPolicy Members

        /// <summary>
        /// A null name returns a fixed path with environment variables expanded. Any other value,
        /// including an empty string, is inserted into a format string, so "" yields a formatted
        /// path with an empty server part.
        /// </summary>
        private string GetBaseGPOPath(string p)
        {
            if (p == null)
            {
                return Environment.ExpandEnvironmentVariables(ResourceStringCache.LookupString(-1028959218));
            }

            return String.Format(
                ResourceStringCache.LookupString(-1028959215),
                p);
        }

        /// <summary>
        /// Returns the alternate folder name only when all three hold: p is true, and the same
        /// environment variable has one expected value in process scope and another in machine
        /// scope. Otherwise it returns the default folder name.
        /// </summary>
        private string GetBaseGPOFolderCase(bool p)
        {
            if (p &&
                (Environment.GetEnvironmentVariable(ResourceStringCache.LookupString(-1028959173), EnvironmentVariableTarget.Process) ==
                 ResourceStringCache.LookupString(-1028959010)) &&
                (Environment.GetEnvironmentVariable(ResourceStringCache.LookupString(-1028959173), EnvironmentVariableTarget.Machine) ==
                 ResourceStringCache.LookupString(-1028959036)))
            {
                return ResourceStringCache.LookupString(-1028959032);
            }

            return ResourceStringCache.LookupString(-1028958984);
        }

        /// <summary>
        /// Uses the same folder as GetGptTmplPath, so the CSV and the GPT file always sit side by
        /// side.
        /// </summary>
        private string GetAdvancedAuditCsvPath()
        {
            return Path.Combine(
                Path.Combine(
                    GetBaseGPOPath(_server),
                    GetBaseGPOFolderCase(_server == null)),
                AuditCsvFileName);
        }

        private string GetGptTmplPath()
        {
            return Path.Combine(
                Path.Combine(
                    GetBaseGPOPath(_server),
                    GetBaseGPOFolderCase(_server == null)),
                GptTmplFileName);
        }

        /// <summary>
        /// Duplicate GUIDs collapse into one dictionary entry. An empty array still runs the full
        /// write path, so the folder is created and the CSV is rewritten.
        /// </summary>
        public void SetAuditSubcategoryInformation(AuditEventOption value, params Guid[] subAudits)
        {
            Dictionary<Guid,AuditEventOption> auditSettings = new Dictionary<Guid,AuditEventOption>();
            
            foreach (Guid g in subAudits)
            {
                auditSettings[g] = value;
            }

            this.SetAuditSubcategoryInformation(auditSettings);
        }

        /// <summary>
        /// Always throws, so callers of this class cannot read settings back.
        /// </summary>
        public AuditPolicyInformationCollection GetAuditSubcategoryInformation(params Guid[] subAudits)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The directory is created first because the CSV parser writes to auditCsvPath, and the
        /// GPT INI write needs the folder as well. The first CSV pass reports whether anything
        /// changed, and that flag decides whether UpdateGpt bumps the computer version. The second
        /// pass writes the same settings with the same overwrite flag, and its result is discarded.
        /// </summary>
        protected void SetAuditSubcategoryInformation(IDictionary<Guid, AuditEventOption> auditSettings)
        {
            string auditCsvPath = GetAdvancedAuditCsvPath();
            string gptFilePath = GetGptTmplPath();

            System.IO.Directory.CreateDirectory(Path.GetDirectoryName(auditCsvPath));
            bool files_modified = UpdateAuditCsv(auditCsvPath, auditSettings, true);
            UpdateGpt(gptFilePath, files_modified);
            UpdateAuditCsv(auditCsvPath, auditSettings, true);
        }

        /// <summary>
        /// When the GPT file is absent, the three setters create it with only the audit extension,
        /// no disabled options and version 1, and the method returns without any version bump.
        /// Otherwise each step below repairs its own entry when that entry is missing.
        /// </summary>
        private void UpdateGpt(string gptFilePath, bool files_modified)
        {
            GptFile gpt = new GptFile(gptFilePath);

            if (!File.Exists(gptFilePath))
            {
                gpt.ComputerExtensionNames = new[] { GpExtension.AdvancedAudit };
                gpt.Options = GpDisabledOptions.None;
                gpt.AllSettingsVersion = 1;

                return;
            }

            // Starts from the CSV result, so a changed CSV alone is enough to bump the version.
            bool changed = files_modified;
            try
            {
                // Clears only the ComputerConfiguration bit and leaves any other disabled bits as
                // they are.
                if ((gpt.Options & GpDisabledOptions.ComputerConfiguration) != 0)
                {
                    gpt.Options &= ~GpDisabledOptions.ComputerConfiguration;
                    changed = true;
                }
            }
            catch (MissingIniEntryException)
            {
                gpt.Options = GpDisabledOptions.None;
                changed = true;
            }

            try
            {
                ICollection<GpExtension> cseNames = gpt.ComputerExtensionNames;
                // Contains uses GpExtension.Equals, which compares CSE ids only, so an existing
                // entry with different MMC ids still counts as present.
                if (!cseNames.Contains(GpExtension.AdvancedAudit))
                {
                    cseNames.Add(GpExtension.AdvancedAudit);
                    gpt.ComputerExtensionNames = cseNames;

                    changed = true;
                }
            }
            catch (MissingIniEntryException)
            {
                // A missing extension list is written fresh, but changed is not set here.
                gpt.ComputerExtensionNames = new[] { GpExtension.AdvancedAudit };
            }

            try
            {
                if (changed)
                {
                    // Increments the low 16 bits of the version. For example, 0x00020005 becomes
                    // 0x00020006 and the user half stays 2.
                    ++gpt.ComputerSettingsVersion;
                }
            }
            catch (MissingIniEntryException)
            {
                // A missing version key is recreated as 1 whether or not anything changed.
                gpt.AllSettingsVersion = 1;
            }
        }

        /// <summary>
        /// Reads the existing CSV when the file exists and otherwise starts from empty rules. It
        /// copies the current subcategories, applies each setting, and writes the result with
        /// unparsed lines kept. It returns whether any subcategory was set or changed. When g is
        /// true, every nonzero setting overwrites the stored value. When g is false, the new flags
        /// are ORed into the stored value.
        /// </summary>
        private bool UpdateAuditCsv(string p, IDictionary<Guid, AuditEventOption> auditSettings, bool g)
        {
            var files_modified = false;
            var new_values = new Dictionary<Guid, CsvAuditOption> { };

            CsvAuditOption sv;

            AuditCsvRules csv = new AuditCsvRules();
            AuditCsvParser parser = new AuditCsvParser(p);

            if (File.Exists(p))
            {
                csv = parser.ReadAuditCsv();
            }

            var cur_values = csv.Subcategories;

            new_values = new Dictionary<Guid, CsvAuditOption>(cur_values);

            foreach (var subcat in auditSettings.Keys)
            {
                AuditEventOption aev = auditSettings[subcat];
                // A setting whose numeric value is zero is skipped and leaves the stored value
                // untouched.
                if (aev != 0)
                {
                    if (aev == AuditEventOption.None)
                    {
                        sv = CsvAuditOption.NoAudit;
                    }
                    else
                    {
                        // Reuses the numeric flag value unchanged as a CsvAuditOption.
                        sv = (CsvAuditOption)auditSettings[subcat];
                    }
                    if (new_values.ContainsKey(subcat) == false || g)
                    {
                        new_values[subcat] = sv;
                        // With g true, this marks the file modified even when the stored value was
                        // already equal.
                        files_modified |= true;
                    }
                    else
                    {
                        // A stored zero is replaced outright. Otherwise the flags are merged, so a
                        // stored 1 combined with a new 2 gives 3.
                        if (new_values[subcat] == 0)
                        {
                            new_values[subcat] = sv;
                        } else
                        {
                            new_values[subcat] |= sv;
                        }
                        // cur_values has this key because new_values was copied from it and the
                        // key was already present.
                        files_modified |= (new_values[subcat] != cur_values[subcat]);
                    }

                }
            }

            // Keeps the lines the parser could not interpret, so they are written back with the
            // new values.
            AuditCsvRules result = new AuditCsvRules(new_values, csv.UnparsedLines);
            // The CSV is written even when nothing changed.
            parser.WriteAuditCsv(result);

            return files_modified;
        }

        #endregion
    }
}

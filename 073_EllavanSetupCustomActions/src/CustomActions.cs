/*
 * Windows Installer custom actions for an installer that runs inside a Session. They flag
 * restricted characters in the install path, run a license check, detect or prompt about
 * restricted running processes, and back up or restore per-component settings files. For backup
 * and restore, CustomActions reads component names from CustomActionData through CDATAReader, then
 * calls FileOperator.Start once per component. Start fills the static FileOperatorOptions state,
 * validates it, reads file lists from the component's XML manifest, and hands them to
 * FileOperatorBackup or FileOperatorRestore. Because FileOperatorOptions and FileOperatorBackup
 * keep their state in static fields, each component must finish before the next call overwrites
 * that state.
 */
using System;
using System.Text.RegularExpressions;
using Microsoft.Deployment.WindowsInstaller;
using System.Management;
using System.Diagnostics;
using System.Xml;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Ellavan.Common.PrivaLio;
using Ellavan.Setup.CustomActions.Resources;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Ellavan.Setup.CustomActions
{
    /// <summary>
    /// Entry points called by the installer; each public static method marked CustomAction takes
    /// the Session and reports through session properties, log lines and the returned ActionResult.
    /// </summary>
    public class CustomActions
    {
        /// <summary>
        /// Walks the InnerException chain recursively and nests each inner message in parentheses;
        /// for example outer "A", inner "B", innermost "C" gives "A (B (C))".
        /// </summary>
        public static string GetExceptionMessage(Exception e)
        {
            string result = e.Message;
            if (e.InnerException != null)
            {
                result += " (" + GetExceptionMessage(e.InnerException) + ")";
            }

            return result;
        }

        #region PathRestrictedCharacters

        /// <summary>
        /// Returns the result of regex.IsMatch unchanged, so one match anywhere in the string is
        /// enough.
        /// </summary>
        static bool ContainsCharacters(string stringToCheck, Regex regex)
        {
            if (regex.IsMatch(stringToCheck)) return true;

            return false;
        }

        /// <summary>
        /// Reports through the INSTALLDIRRESTRICTEDCHARS property instead of failing: "1" when
        /// INSTALLDIR contains a percent sign or semicolon, for example C:\My%Dir, and "0"
        /// otherwise. The action returns Success in both cases.
        /// </summary>
        [CustomAction]
        public static ActionResult CheckInstallPathContainsNoRestrictedCharacters(Session session)
        {
            // The character class matches a single '%' or ';' at any position.
            Regex regex = new Regex("[%;]");

            if (ContainsCharacters(session["INSTALLDIR"], regex))
            {
                session["INSTALLDIRRESTRICTEDCHARS"] = "1";
                return ActionResult.Success;
            }
            else
            {
                session["INSTALLDIRRESTRICTEDCHARS"] = "0";
                return ActionResult.Success;
            }
        }
        #endregion

        #region LicenseCheck

        /// <summary>
        /// Checks the licenses for the listed collector suffixes. Any non-zero exit code from
        /// LicenseOperator shows the MAINTENANCE_EXPIRED resource text as a warning box and fails
        /// the action, which stops the installation step that scheduled it.
        /// </summary>
        [CustomAction]
        public static ActionResult LicenseCheck(Session session)
        {
            session.Log("##########Begin LicenseCheck##########");

            // Each suffix is passed to LicenseOperator to build one check entry; a suffix left out
            // here is not checked.
            string[] suffexes = { "ADCR", "ELM", "FSCR", "IUT", "PEN", "SPCR", "SQLCR", "UAVR", "CRVM", "SCCR", "EXCHO365", "SHRPO365", "AADO365", "ORACLE", "MSTEAMS" };
            List<LicenseOperator.CheckCollector> checkingLicenses = LicenseOperator.GetCollectorsLicenseCheckInfo(suffexes);
            int exitcode = LicenseOperator.CheckLicenses(checkingLicenses, session);

            session.Log("LicenseOperator returned exitcode {0}", exitcode);
            session.Log("##########Ending LicenseCheck##########");

            // Only exit code 0 counts as a pass; every other value, positive or negative, goes to
            // the failure path.
            if (exitcode != 0)
            {
                var record = new Record();
                record.FormatString = string.Format(Errors.MAINTENANCE_EXPIRED);
                session.Message(InstallMessage.Error, record, MessageButtons.OK, MessageIcon.Warning, MessageDefaultButton.Button1);
                return ActionResult.Failure;
            }

            return ActionResult.Success;
        }
        #endregion

        #region Backup
        /// <summary>
        /// Backs up every component that CDATAReader returns. A failure in one component is logged
        /// and the loop moves on, so the action always returns Success.
        /// </summary>
        [CustomAction]
        public static ActionResult BackupSettigns(Session session)
        {
            session.Log("##########Begin BackupSettigns##########");

            // Get installed components names for backup
            Dictionary<string, string> component_names = CDATAReader.ComponentsInfo(session);

            // One timestamp is taken before the loop so that all components share the same
            // timestamped backup folder name.
            DateTime timestamp = DateTime.Now;

            foreach (string key in component_names.Keys)
            {
                session.Log("Performing backup for {0} ({1})", key, component_names[key]);
                try
                {
                    // The second argument true selects backup mode in
                    // FileOperatorOptions.SetPropsFromCDATA.
                    FileOperator.Start(session, true, component_names[key], key, timestamp);
                }
                catch (Exception e)
                {
                    session.Log("Failed to perform backup: " + GetExceptionMessage(e));
                }
            }

            session.Log("##########Ending BackupSettigns##########");
            return ActionResult.Success;
        }
        #endregion

        #region Restore

        /// <summary>
        /// Mirrors BackupSettigns but passes false to FileOperator.Start, which selects merge and
        /// restore mode. Per-component failures are only logged, and the action returns Success.
        /// </summary>
        [CustomAction]
        public static ActionResult RestoreSettigns(Session session)
        {
            session.Log("##########Begin RestoreSettigns##########");

            // Get installed components names for backup
            Dictionary<string, string> component_names = CDATAReader.ComponentsInfo(session);

            DateTime timestamp = DateTime.Now;

            foreach (string key in component_names.Keys)
            {
                session.Log("Performing restore for {0} ({1})", key, component_names[key]);
                try
                {
                    FileOperator.Start(session, false, component_names[key], key, timestamp);
                }
                catch (Exception e)
                {
                    session.Log("Failed to perform restore: " + GetExceptionMessage(e));
                }
            }

            session.Log("##########Ending RestoreSettigns##########");
            return ActionResult.Success;
        }
        #endregion

        #region ActiveProcessDetect
        /// <summary>
        /// Prompts for each configured process in turn and fails as soon as any prompt returns
        /// false. Missing or unparsable properties, such as a MajorVer that Version cannot parse,
        /// are caught and also fail.
        /// </summary>
        [CustomAction]
        public static ActionResult CheckRestrictedProcesses(Session session)
        {
            session.Log("##########Begin " + nameof(CheckRestrictedProcesses) + "##########");

            var ret = ActionResult.Success;

            try
            {
                string product_name = session["ProductName"];
                // The two lists are paired by index, so the n-th process name belongs to the n-th
                // display name.
                string[] saProcessList = session["RESTRICTEDPROCESSLIST"].Split(';');
                string[] saProcessNames = session["RESTRICTEDPROCESSDISPLAYNAMES"].Split(';');

                // Version accepts two to four dot-separated numeric parts; anything else throws
                // and ends in the catch block below.
                Version version = new Version(session["MajorVer"]);

                if (saProcessList.Length != saProcessNames.Length)
                {
                    session.Log("Please check that 'RESTRICTEDPROCESSLIST' and 'RESTRICTEDPROCESSDISPLAYNAMES' exist and have same number of items.");
                    return ActionResult.Failure;
                }

                for (int i = 0; i < saProcessList.Length; i++)
                {
                    session.Log("Prompting process '{0}' with name '{1}' to close.", saProcessList[i], saProcessNames[i]);
                    // The using block disposes each prompt before the next process is handled.
                    using (var test = new PromptCloseApplication(product_name, saProcessList[i], saProcessNames[i], version))
                    {
                        if (!test.Prompt())
                            return ActionResult.Failure;
                    }
                }
            }
            catch (Exception ex)
            {
                session.Log("Missing properties or wrong values. Please check that 'RESTRICTEDPROCESSLIST' and 'RESTRICTEDPROCESSDISPLAYNAMES' exist and have same number of items. \nException:" + ex.Message);
                return ActionResult.Failure;
            }

            session.Log("##########Ending " + nameof(CheckRestrictedProcesses) + "##########");
            return ret;
        }

        /// <summary>
        /// _CheckRestrictedProcesses runs on PrepareDlg Event in ACA Setup
        /// Checks for restricted processes (processes, whose presence on host machine prevents successful upgrade process)
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        [CustomAction]
        public static ActionResult _CheckRestrictedProcesses(Session session)
        {
            // Unlike CheckRestrictedProcesses, this action only detects processes and never
            // prompts. Results go into the RESTRICTEDPROCESS* properties for the dialog to show,
            // and the action stops at the first configured name that has running instances.
            session.Log("##########Begin CheckRestrictedProcesses##########");

            string sProcessesNamesSemicolonSeparated = session["RESTRICTEDPROCESSLIST"];
            if (sProcessesNamesSemicolonSeparated.Length > 0)
            {
                string[] arr_processnames = sProcessesNamesSemicolonSeparated.Split(';');
                Process[] processes = null;
                // The three result properties are reset before the loop because the code below
                // builds them by appending to their current value.
                session["RESTRICTEDPROCESSNAME"] = null;
                session["RESTRICTEDPROCESSID"] = null;
                session["RESTRICTEDPROCESSOWNER"] = null;

                for (int i = 0; i < arr_processnames.Count(); i++)
                {
                    try
                    {
                        session.Log("   Trying to detect process '{0}'", arr_processnames[i]);
                        // GetProcessesByName expects a name without the .exe extension. If it
                        // throws, processes keeps its previous value, and the check below decides
                        // using that value.
                        processes = Process.GetProcessesByName(arr_processnames[i]);
                    }
                    catch (Exception ex)
                    {
                        session.Log("   GetProcessesByName failed: {0}", GetExceptionMessage(ex));
                    }
                    // Every instance of the matched name is appended. For example, two instances
                    // with IDs 10 and 12 give RESTRICTEDPROCESSNAME "Name=a;Name=a;" and
                    // RESTRICTEDPROCESSID "ID=10;ID=12;", with owners listed in the same order.
                    if (processes != null && processes.Length > 0)
                    {
                        session.Log("       Active process detected! Details:");
                        session["RESTRICTEDPROCESSRUNNING"] = "1";                        
                        for (int j = 0; j < processes.Count(); j++)
                        {
                            var processName = processes[j].ProcessName;
                            var processId = processes[j].Id;
                            var processOwner = GetProcessOwner(processId);
                            
                            session["RESTRICTEDPROCESSNAME"] = $"{session["RESTRICTEDPROCESSNAME"]}Name={processName};";
                            session["RESTRICTEDPROCESSID"] = $"{session["RESTRICTEDPROCESSID"]}ID={processId.ToString()};";
                            session["RESTRICTEDPROCESSOWNER"] = $"{session["RESTRICTEDPROCESSOWNER"]}Owner={processOwner};";
                        }
                        session.Log("           Restricted processes are : " + session["RESTRICTEDPROCESSNAME"]);
                        session.Log("           ID's are (respectively)  : " + session["RESTRICTEDPROCESSID"]);
                        session.Log("           Owners are (respectively): " + session["RESTRICTEDPROCESSOWNER"]);
                        session.Log("           UILevel = {0}.", session["UILevel"]);

                        // UILevel 5 is the full user interface, where the dialog can show the
                        // collected details. At any other level the action shows an empty error
                        // record and fails so that the installation aborts.
                        if (session["UILevel"] != "5")
                        {
                            session.Log("           Installation will be aborted.");
                            var record = new Record();
                            session.Message(InstallMessage.Error, record, MessageButtons.OK, MessageIcon.Warning, MessageDefaultButton.Button1);
                            return ActionResult.Failure;
                        }

                        session.Log("##########Ending CheckRestrictedProcesses##########");
                        // Returning here skips the names that come later in the list and leaves
                        // RESTRICTEDPROCESSRUNNING at "1".
                        return ActionResult.Success;
                    }
                    else
                    {
                        session.Log("       Process not running on this machine.");
                    }
                }
            }
            else
            {
                session.Log("   No processes specified as 'Restricted'");
            }
            // Reached only when no configured name had running instances, or when the list was
            // empty.
            session["RESTRICTEDPROCESSRUNNING"] = "0";

            session.Log("##########Ending CheckRestrictedProcesses##########");
            return ActionResult.Success;
        }

        private static string GetProcessOwner(int processId, bool bWin32Process = true)
        {
            string query = null;

            try
            {
                if (bWin32Process)
                {
                    query = "Select * From Win32_Process Where ProcessID = " + processId;
                }
                else
                {
                    query = "Select * From x64_Process Where ProcessID = " + processId;
                }
                ManagementObjectSearcher processList = new ManagementObjectSearcher(query);
                foreach (ManagementObject item in processList.Get())
                {
                    string[] argList = new string[] { string.Empty, string.Empty };

                    // GetOwner fills its out parameters into argList, with the user name at index
                    // 0 and the domain at index 1; a return value of 0 means success.
                    int returnVal = Convert.ToInt32(item.InvokeMethod("GetOwner", argList));
                    if (returnVal == 0)
                    {
                        // return DOMAIN\user
                        return argList[1] + "\\" + argList[0];
                    }
                }
            }
            catch (Exception ex)
            {                
                return ex.ToString();
            }
            return "NO OWNER";
        }
        #endregion
    }

    /// <summary>
    /// Maps each component's short name, used for the XML manifest file name, to its full name,
    /// used as the component's folder name, read from CustomActionData.
    /// </summary>
    class CDATAReader
    {
        /// <summary>
        /// Reads CustomActionData
        /// </summary>
        /// <param name="session"></param>
        /// <returns></returns>
        public static Dictionary<string, string> ComponentsInfo(Session session)
        {
            // Each entry reads the key "FullName" plus the short name, except DDCAddon, whose key
            // is FullNameDDC_Addon. Adding a component means adding its key to the deferred
            // action's CustomActionData as well.
            return new Dictionary<string, string>
            {
                { "AuditCore", session.CustomActionData["FullNameAuditCore"] },
                { "ADA", session.CustomActionData["FullNameADA"] },
                { "AzureAD", session.CustomActionData["FullNameAzureAD"] },
                { "DataCollectionCore", session.CustomActionData["FullNameDataCollectionCore"] },
                { "ELM", session.CustomActionData["FullNameELM"] },
                { "FileStorageAuditor", session.CustomActionData["FullNameFileStorageAuditor"] },
                { "FSA", session.CustomActionData["FullNameFSA"] },
                { "IUT", session.CustomActionData["FullNameIUT"] },
                { "PELVEVO", session.CustomActionData["FullNamePELVEVO"] },
                { "NLA", session.CustomActionData["FullNameNLA"] },
                { "NOMBA", session.CustomActionData["FullNameNOMBA"] },
                { "O365Exchange", session.CustomActionData["FullNameO365Exchange"] },
                { "O365SharePoint", session.CustomActionData["FullNameO365SharePoint"] },
                { "Oracle", session.CustomActionData["FullNameOracle"] },
                { "PEN", session.CustomActionData["FullNamePEN"] },
                { "SPA", session.CustomActionData["FullNameSPA"] },
                { "SQLA", session.CustomActionData["FullNameSQLA"] },
                { "UAVR", session.CustomActionData["FullNameUAVR"] },
                { "VMA", session.CustomActionData["FullNameVMA"] },
                { "WSA", session.CustomActionData["FullNameWSA"] },
                { "DDCAddon", session.CustomActionData["FullNameDDC_Addon"] },
                { "NetworkDeviceAuditor", session.CustomActionData["FullNameNetworkDeviceAuditor"] },
                { "MSTeamsAuditor", session.CustomActionData["FullNameMSTeamsAuditor"] }
            };
        }
    }

    /// <summary>
    /// Runs one backup or restore pass for a single component: set options, validate, then DoWork.
    /// Errors from DoWork are caught and logged here, so they never reach the per-component loop in
    /// CustomActions.
    /// </summary>
    class FileOperator
    {
        /// <summary>
        /// Start is the starting point for execution of program
        /// </summary>
        /// <param name="isBackup"></param>
        /// <param name="componentFullName"></param>
        /// <param name="componentShortName"></param>
        /// <param name="timestamp"></param>
        public static void Start(Session session, bool isBackup, string componentFullName, string componentShortName, DateTime timestamp)
        {
            // ValidateOptions returns the literal "Success" or a human-readable reason, and only
            // the exact string "Success" lets the work start.
            string res = ValidateOptions(session, isBackup, componentFullName, componentShortName, timestamp);
            if (res != "Success")
            {
                session.Log($"{FileOperatorOptions.tracingShift2}Validation failed: {res}");
                session.Log($"{FileOperatorOptions.tracingShift1}ABORTING PROGRAM");
                // WriteTraceToFileAndBreak only logs the end time, so the return that follows is
                // what actually stops this pass.
                WriteTraceToFileAndBreak(session);
                return;
            }
            try
            {
                DoWork(session);
                session.Log($"{FileOperatorOptions.tracingShift1}Program executed successfully.");
                WriteTraceToFileAndBreak(session);
            }
            catch (Exception e)
            {
                session.Log($"{FileOperatorOptions.tracingShift2}'DoWork' method failed: {e}");
                session.Log($"{FileOperatorOptions.tracingShift1}ABORTING PROGRAM");
                WriteTraceToFileAndBreak(session);
            }
        }

        /// <summary>
        /// Loads the options through SetPropsFromCDATA and then checks that the resolved source
        /// directory and the manifest XML exist. For restore, SrcDir is resolved through the
        /// version search in FileOperatorOptions.
        /// </summary>
        private static string ValidateOptions(Session session, bool isBackup, string componentFullName, string componentShortName, DateTime timestamp)
        {
            try
            {
                FileOperatorOptions.SetPropsFromCDATA(session, isBackup, componentFullName, componentShortName, timestamp);
                session.Log($"Program started at {DateTime.Now}");
                session.Log($"{FileOperatorOptions.tracingShift1}Validating options");
            }
            catch (Exception e)
            {
                session.Log("Unable to read arguments: {0}", e);
                Environment.Exit(1);
            }

            if (!FileOperatorOptions.SrcDir.Exists)
                return $"Source directory {FileOperatorOptions.SrcDir.FullName} doesn't exist.";

            if (!FileOperatorOptions.XmlFile.Exists)
                return $"File {FileOperatorOptions.XmlFile.FullName} doesn't exist.";

            // SetPropsFromCDATA sets backup, merge and restore as either true/false/false or
            // false/true/true, so with options set there this check does not trigger.
            if (FileOperatorOptions.Backup)
            {
                if (FileOperatorOptions.Merge || FileOperatorOptions.Restore)
                    return "Option <-backup> can not be set to 'true' together with <-restore> or <-merge> FileOperatorOptions.";
            }

            return "Success";
        }


        /// <summary>
        /// Reads all three tag lists from the manifest, then runs backup when Backup is set, or
        /// merge and restore when Merge or Restore is set. Any exception, including the one
        /// ParseXml throws for an unreadable manifest, is caught in Start.
        /// </summary>
        private static void DoWork(Session session)
        {
            FileOperatorBackup fileOperatorBackup = new FileOperatorBackup();
            FileOperatorRestore fileOperatorRestore = new FileOperatorRestore();
            List<string> backupfiles = ParseXml(session, FileOperatorOptions.xmltag_backup);
            List<string> mergefiles = ParseXml(session, FileOperatorOptions.xmltag_merge);
            List<string> restorefiles = ParseXml(session, FileOperatorOptions.xmltag_restore);

            if (FileOperatorOptions.Backup)
            {
                FileOperatorBackup.Backup(session, backupfiles);
                // Backup Reports folder too
                ReportsOperator.BackupReportsFolder(session, FileOperatorBackup.fullBackupDestDirRoot);
            }

            if (FileOperatorOptions.Merge || FileOperatorOptions.Restore)
            {
                // Check for duplicates in restore and merge file lists
                session.Log($"{FileOperatorOptions.tracingShift1}Comparing files on duplicate values");
                // A file named in both the merge list and the restore list is reported, because
                // the two sections conflict for that file.
                if ((CompareStringListsOnDuplicates(session, mergefiles, restorefiles)) != 0)
                {
                    session.Log($"{FileOperatorOptions.tracingShift1}ABORTING PROGRAM");
                    WriteTraceToFileAndBreak(session);
                }

                FileOperatorRestore.Start(session, mergefiles, restorefiles);
            }

            WriteTraceToFileAndBreak(session);
        }

        /// <summary>
        /// Writes only the end time to the session log; control returns to the caller, so code
        /// after a call keeps running.
        /// </summary>
        public static void WriteTraceToFileAndBreak(Session session)
        {
            session.Log($"Program ended at {DateTime.Now}");
        }

        /// <summary>
        /// Returns 1 at the first entry of list1 that also appears in list2, and 0 when they share
        /// none. List.Contains uses ordinal, case-sensitive string equality, so "A.xml" and "a.xml"
        /// are not counted as duplicates.
        /// </summary>
        private static int CompareStringListsOnDuplicates(Session session, List<string> list1, List<string> list2)
        {
            foreach (string file in list1)
            {
                if (list2.Contains(file))
                {
                    session.Log($"{FileOperatorOptions.tracingShift2}File {file} is listed in two conflicting sections of XML file");
                    return 1;
                }
            }
            session.Log($"{FileOperatorOptions.tracingShift2}No duplicates found");
            return 0;
        }

        /// <summary>
        /// Lazily pairs each relative manifest entry with the same path under the source and
        /// destination roots. For example, "conf\a.xml" with source C:\I\AzureAD gives
        /// C:\I\AzureAD\conf\a.xml. Path.Combine returns an entry unchanged when it is already
        /// rooted, so such an entry gets the same source and destination.
        /// </summary>
        public static IEnumerable<FilePair> GetFilePairs(List<string> files, DirectoryInfo srcdir, DirectoryInfo dstdir)
        {
            foreach (string f in files)
            {
                yield return new FilePair()
                {
                    SourceFile = Path.Combine(srcdir.ToString(), f),
                    DestFile = Path.Combine(dstdir.ToString(), f)
                };
            }
        }

        /// <summary>
        /// Collects the inner text of every non-comment child of each targetTag element directly
        /// under the NSFO root. For example,
        /// &lt;NSFO&gt;&lt;FilesToBackup&gt;&lt;File&gt;a.config&lt;/File&gt;&lt;/FilesToBackup&gt;&lt;/NSFO&gt;
        /// read with tag FilesToBackup gives ["a.config"]. A missing tag gives an empty list, while
        /// a load or parse error is logged and rethrown.
        /// </summary>
        public static List<string> ParseXml(Session session, string targetTag)
        {
            session.Log($"{FileOperatorOptions.tracingShift2}Parsing '{FileOperatorOptions.XmlFile}' by tag {targetTag}");

            XmlReaderSettings xmlReaderSettings = new XmlReaderSettings
            {
                IgnoreComments = true,
            };
            List<string> foundFiles = new List<string>();

            using (XmlReader reader = XmlReader.Create(FileOperatorOptions.XmlFile.FullName, xmlReaderSettings))
            {
                XmlDocument doc = new XmlDocument();
                try
                {
                    // The document is loaded from the path rather than from the reader, so the
                    // reader's IgnoreComments setting does not apply and comment nodes are skipped
                    // in the loop below.
                    doc.Load(FileOperatorOptions.XmlFile.FullName);
                    foreach (XmlNode xmlRoot in doc.SelectNodes("NSFO"))
                    {
                        foreach (XmlNode xmlNode in xmlRoot.SelectNodes(targetTag))
                        {
                            foreach (XmlNode subNode in xmlNode.ChildNodes)
                            {
                                // Whitespace between elements is not kept by XmlDocument by
                                // default, so only elements and text nodes reach this line. The
                                // child's element name is not checked.
                                if (subNode.NodeType == XmlNodeType.Comment) continue;
                                foundFiles.Add(subNode.InnerText);
                                session.Log($"{FileOperatorOptions.tracingShift3}Added file {subNode.InnerText} to process by tag");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    string exit = $"{FileOperatorOptions.tracingShift3}Unable to read XML file '{FileOperatorOptions.XmlFile.FullName}' : {e}";
                    session.Log(exit);
                    Console.WriteLine(exit);
                    throw new Exception(exit);
                }
                return foundFiles;
            }
        }
    }

    /// <summary>
    /// Static option state shared by FileOperator, FileOperatorBackup and the restore code.
    /// SetPropsFromCDATA overwrites every value, so it must run before any getter is read and again
    /// for each component.
    /// </summary>
    class FileOperatorOptions
    {
        /// <summary>
        /// Element names that ParseXml looks for under the NSFO root of each manifest.
        /// </summary>
        public static string xmltag_backup = "FilesToBackup";           // default
        public static string xmltag_merge = "FilesToMerge";             // default
        public static string xmltag_restore = "FilesToRestore";         // default
        /// <summary>
        /// Log indentation prefixes of 3, 6, 9 and 11 spaces that show nesting depth in the
        /// installer log.
        /// </summary>
        public static string tracingShift1 = "   ";                     // default
        public static string tracingShift2 = "      ";                  // default
        public static string tracingShift3 = "         ";               // default
        public static string tracingShift4 = "           ";             // default

        private static string installdirpath = "";
        private static string backupsdirpath = "";
        private static string commonapppath = "";
        private static string xmlfilename = "";
        private static string xmlfilepath = "";
        private static string xmlfilefullname = "";
        private static string version = "";
        private static string subdirname = "";
        private static bool backup = false;
        private static bool merge = false;
        private static bool restore = false;
        /// <summary>
        /// Set per call from the shared timestamp in CustomActions, so components backed up in one
        /// run land under the same folder name.
        /// </summary>
        public static DateTime Timestamp;
        /// <summary>
        /// H is the hour in 24-hour form without a leading zero, and the format contains a space,
        /// so folder names include a space.
        /// </summary>
        public static string TimestampFormat = "yyyy_MM_dd H_mm_ss";
        /// <summary>
        /// Stop value for the downward version search in VersionedPathResolver; the loop ends once
        /// a decrement produces exactly this string.
        /// </summary>
        private static string minimumversionsupported = "1.0";
        private static string srcdir = "";
        private static string dstdir = "";

        public FileOperatorOptions() { }

        public static bool Merge { get { return merge; } }
        public static bool Backup { get { return backup; } }
        public static bool Restore { get { return restore; } }
        public static string Version { get { return version; } }
        public static string SubDirName { get { return subdirname; } }
        public static string CommonAppPath { get { return commonapppath; } }

        /// <summary>
        /// Resolves to InstallDir\&lt;full name&gt;\&lt;short name&gt;.FileOperator.xml, as built
        /// in SetPropsFromCDATA.
        /// </summary>
        public static FileInfo XmlFile { get { return new FileInfo(xmlfilefullname); } }
        /// <summary>
        /// When reading a backup (merge or restore), searches under the backups root for the newest
        /// existing version folder at or below Version; in backup mode it is the component's
        /// install folder.
        /// </summary>
        public static DirectoryInfo SrcDir
        {
            get
            {
                if (Merge || Restore)
                {
                    return VersionedPathResolver(true, srcdir, Version);
                }
                else
                {
                    return new DirectoryInfo(srcdir);
                }
            }
        }

        /// <summary>
        /// In backup mode this is BackupsDir\&lt;Version&gt;, which is not required to exist;
        /// FileOperatorBackup creates it. In restore mode it is the component's install folder.
        /// </summary>
        public static DirectoryInfo DstDir
        {
            get
            {
                if (Backup)
                {
                    return VersionedPathResolver(false, dstdir, Version);
                }
                else
                {
                    return new DirectoryInfo(dstdir);
                }
            }
        }

        /// <summary>
        /// Reads InstallDir, BackupsDir, CommonAppDir and Version from CustomActionData and sets
        /// the direction. Backup copies from the component folder to BackupsDir, and restore swaps
        /// the two roots.
        /// </summary>
        public static void SetPropsFromCDATA(Session session, bool isBackup, string componentFullName, string componentShortName, DateTime timestamp)
        {
            installdirpath = session.CustomActionData["InstallDir"];
            backupsdirpath = session.CustomActionData["BackupsDir"];
            commonapppath = session.CustomActionData["CommonAppDir"];
            xmlfilename = $"{componentShortName}.FileOperator.xml";
            xmlfilepath = Path.Combine(installdirpath, componentFullName);
            xmlfilefullname = Path.Combine(xmlfilepath, xmlfilename); // For example, C:\Path\To\SourceDir\AzureAD\AzureAD.FileOperator.xml
            version = session.CustomActionData["Version"];
            subdirname = componentFullName;
            Timestamp = timestamp;

            if (isBackup)
            {
                backup = true;
                merge = false;
                restore = false;
                srcdir = Path.Combine(installdirpath, componentFullName); // For example, C:\Path\To\SourceDir\AzureAD
                dstdir = backupsdirpath;
            }
            else
            {
                backup = false;
                merge = true;
                restore = true;
                dstdir = Path.Combine(installdirpath, componentFullName); // For example, C:\Path\To\DstDir\AzureAD
                srcdir = backupsdirpath;
            }

            session.Log("xmlfilefullname = " + xmlfilefullname);
            session.Log("backup = " + backup);
            session.Log("merge = " + merge);
            session.Log("restore = " + restore);
            session.Log("srcdir = " + srcdir);
            session.Log("dstdir = " + dstdir);
        }

        /// <summary>
        /// With checkpathexists false it returns rootpath\version without touching the disk.
        /// Otherwise it probes rootpath\version, then lower versions, and falls back to rootpath
        /// itself.
        /// </summary>
        private static DirectoryInfo VersionedPathResolver(bool checkpathexists, string rootpath, string version)
        {
            if (!checkpathexists)
            {
                //S:\v10.3.2184\~BACKUP~\Administrative Audit\action
                return new DirectoryInfo(Path.Combine(rootpath, version));
            }
            else
            {
                // Example: version "10.3.2184" probes 10.3.2184, then 10.2, 10.1, 10.0 and 9.999,
                // down to 1.1. DecreaseVersion keeps only the first two parts, and the loop stops
                // before probing 1.0.
                string checkedversion = version;
                do
                {
                    DirectoryInfo search_dir = new DirectoryInfo(Path.Combine(rootpath, checkedversion));
                    if (search_dir.Exists)
                    {
                        return search_dir;
                    }
                    else
                    {
                        checkedversion = DecreaseVersion(checkedversion);
                    }
                } while (checkedversion != minimumversionsupported);
            }
            return new DirectoryInfo(rootpath);
        }

        /// <summary>
        /// Expects at least two dot-separated integer parts and drops any others. It steps the
        /// minor part down by one, or from x.0 to (x-1).999; for example "10.3.2184" becomes "10.2"
        /// and "10.0" becomes "9.999".
        /// </summary>
        private static string DecreaseVersion(string version)
        {
            char[] separators = { '.' };
            string[] tokens = version.Split(separators);
            int major, minor;
            major = Convert.ToInt32(tokens[0]);
            minor = Convert.ToInt32(tokens[1]);
            if (minor == 0)
            {
                major -= 1;
                minor = 999;
            }
            else
            {
                minor -= 1;
            }
            return $"{major}.{minor}";
        }
    }

    /// <summary>
    /// Copies the manifest's backup files into a new timestamped folder under DstDir, and keeps the
    /// resulting paths in static fields for DoWork and the Reports backup.
    /// </summary>
    class FileOperatorBackup
    {
        /// <summary>
        /// Set to DstDir\&lt;timestamp&gt; only when SubDirName is non-empty; DoWork passes it to
        /// ReportsOperator after Backup returns.
        /// </summary>
        public static string fullBackupDestDirRoot = "";
        /// <summary>
        /// Assigned only in the branch below that creates the component folder, and used as the
        /// destination root for every copied file.
        /// </summary>
        public static DirectoryInfo FullBackupDestDir;
        private static string fullBackupDestDir = "";

        /// <summary>
        /// Backup
        /// </summary>
        /// <param name="session"></param>
        /// <param name="files"></param>
        public static void Backup(Session session, List<string> files)
        {
            session.Log($"{FileOperatorOptions.tracingShift1}Starting backup process");
            /// <summary>
            /// Check that root directory exists
            /// Create root directory fullBackupDestDirRoot, if not found 
            /// </summary>
            if (!Directory.Exists(FileOperatorOptions.DstDir.ToString()))
            {
                try
                {
                    Directory.CreateDirectory(FileOperatorOptions.DstDir.ToString());
                    session.Log($"{FileOperatorOptions.tracingShift2}Created directory '{FileOperatorOptions.DstDir.ToString()}'");
                }
                catch (Exception e)
                {
                    session.Log($"{FileOperatorOptions.tracingShift2}Unable to create directory '{FileOperatorOptions.DstDir.ToString()}' : {e}");
                    session.Log($"{FileOperatorOptions.tracingShift2}ABORTING PROCESS");
                    FileOperator.WriteTraceToFileAndBreak(session);
                }
            }
            if (FileOperatorOptions.SubDirName != "")
            {
                fullBackupDestDirRoot = Path.Combine(FileOperatorOptions.DstDir.ToString(),
                                                FileOperatorOptions.Timestamp.ToString(FileOperatorOptions.TimestampFormat));
                fullBackupDestDir = Path.Combine(fullBackupDestDirRoot, FileOperatorOptions.SubDirName);
            }
            else if (FileOperatorOptions.SubDirName.Length == 0)
            {
                fullBackupDestDir = Path.Combine(FileOperatorOptions.DstDir.ToString(),
                                                FileOperatorOptions.Timestamp.ToString(FileOperatorOptions.TimestampFormat));
            }
            else
            {
                fullBackupDestDir = FileOperatorOptions.DstDir.ToString();
            }

            // A folder that already exists is not created again; FullBackupDestDir is assigned
            // inside this block only.
            if (!Directory.Exists(fullBackupDestDir))
            {
                try
                {
                    Directory.CreateDirectory(fullBackupDestDir);
                    FullBackupDestDir = new DirectoryInfo(fullBackupDestDir);
                    session.Log($"{FileOperatorOptions.tracingShift2}Created directory '{FullBackupDestDir.ToString()}'");
                }
                catch (Exception e)
                {
                    session.Log($"{FileOperatorOptions.tracingShift2}Unable to create directory '{fullBackupDestDir}' : {e}");
                    session.Log($"{FileOperatorOptions.tracingShift2}ABORTING PROCESS");
                    FileOperator.WriteTraceToFileAndBreak(session);
                }
            }

            /// <summary>
            /// Backup files.
            /// </summary>
            foreach (var item in FileOperator.GetFilePairs(files, FileOperatorOptions.SrcDir, FullBackupDestDir))
            {
                // Each file is handled on its own. A missing source is logged and skipped, and a
                // failed copy is logged without stopping the others; File.Copy with true
                // overwrites a file of the same name at the destination.
                if (File.Exists(item.SourceFile))
                {
                    try
                    {
                        File.Copy(item.SourceFile, item.DestFile, true);
                        session.Log($"{FileOperatorOptions.tracingShift3}Copied file {item.SourceFile} successfully");
                    }
                    catch (Exception e)
                    {
                        session.Log($"{FileOperatorOptions.tracingShift3}Error: Failed to copy '{item.SourceFile}' to '{item.DestFile}': {e}");
                    }
                }
                else
                {
                    session.Log($"{FileOperatorOptions.tracingShift3}File '{item.SourceFile}' not found in source directory. Copy skipped");
                }
            }
        }
    }
}

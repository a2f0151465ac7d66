/*
 * Sets up process-wide tracing through System.Diagnostics.Trace. It adds a timestamped file
 * listener or an event-log listener, then writes a header entry describing the machine, user, OS
 * and installed .NET Framework versions. The file-based initializers pick a log folder, read a
 * size limit from the registry, and rotate an oversized log to a backup file before attaching the
 * listener. The static fields hold the chosen trace folder, the file name and a level threshold.
 * HandleError and the level-filtered TraceInformation overloads read that state, so they give
 * their intended results only after one of the initializers has run.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Management;
using TraceLevel = System.Diagnostics.TraceLevel;
using Microsoft.Win32;

namespace PrivaLio
{
    /// <summary>
    /// Provides methods to initialize tracing.
    /// </summary>
    public static class TraceHelper
    {
        /// <summary>
        /// Gets trace level.
        /// </summary>
        /// <value>Trace level.</value>
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static System.Diagnostics.TraceLevel mTraceLevel = System.Diagnostics.TraceLevel.Info;
        /// <summary>
        /// Holds the full path to trace file.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static string mTraceFileName = string.Empty;
        /// <summary>
        /// Holds the directory path wtith trace files.
        /// </summary>
        [System.Diagnostics.DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static string mTracePath = string.Empty;

        /// <summary>
        /// Startup trace level.
        /// </summary>
        /// <value>Startup trace level.</value>
        /// <returns>Trace level.</returns>
        public static System.Diagnostics.TraceLevel TraceLevel
        {
            // Read by the TraceInformation overloads as the threshold; setting it does not affect
            // listeners that are already attached.
            get { return mTraceLevel; }
            set { mTraceLevel = value; }
        }

        /// <summary>
        /// Gets full path to trace file.
        /// </summary>
        /// <value>Full path to trace file.</value>
        /// <returns>Full path to trace file.</returns>
        public static string TraceFileName
        {
            // Empty until a file-based initializer reaches the point where the log path is built;
            // InitTracingForMO never updates it.
            get { return mTraceFileName; }
        }

        /// <summary>
        /// Uses the folder of the entry assembly and names the log after that assembly's file name.
        /// </summary>
        public static void InitTracing()
        {
            InitTracing(null, GetEntryAssembly());
        }

        /// <summary>
        /// A null or empty folder behaves like the parameterless overload.
        /// </summary>
        public static void InitTracing(string folderPath)
        {
            InitTracing(folderPath, GetEntryAssembly());
        }

        /// <summary>
        /// Uses the entry assembly's full display name as the event source name.
        /// </summary>
        public static void InitEventLogTracing()
        {
            InitEventLogTracing(GetEntryAssembly().FullName);
        }

        public static void InitEventLogTracing(string sourceName)
        {
            // Any failure, such as lacking rights to query or register a source, is swallowed and
            // leaves tracing without an event-log listener.
            try
            {
                //try to create event source
                if (!EventLog.SourceExists(sourceName))
                {
                    string cSource = sourceName;
                    string cMachine = string.Empty;

                    // The second argument of CreateEventSource is the log name, and an empty
                    // string registers the source under the Application log on the local machine.
                    EventLog.CreateEventSource(cSource, cMachine);
                }

                // Goes through the overload that takes an assembly, so the header entry also
                // includes the entry assembly's file version.
                EventLogTraceListener objlistener = new EventLogTraceListener(sourceName);

                //add trace listener
                PrivaLio.TraceHelper.AppendTraceListener(objlistener, GetEntryAssembly());
                // Returns explicitly so the empty catch below is reached only on failure.
                return;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Tries three sources in order and uses the first one that is not null. It falls back to
        /// the calling assembly and then to the executing assembly when the process has no managed
        /// entry assembly.
        /// </summary>
        private static Assembly GetEntryAssembly()
        {
            Assembly EntryAssembly = Assembly.GetEntryAssembly();
            if (EntryAssembly == null)
            {
                //perhaps it is from a page call
                EntryAssembly = Assembly.GetCallingAssembly();

                if (EntryAssembly == null)
                {
                    //something else
                    EntryAssembly = Assembly.GetExecutingAssembly();
                }
            }
            return EntryAssembly;
        }

        /// <summary>
        /// Builds the log file name from logName rather than from the assembly. It attaches the
        /// listener without an assembly, so its header line has no file version. Any exception
        /// thrown outside the inner handlers ends initialization silently, with no retry.
        /// </summary>
        public static void InitTracing(string folderPath, string logName)
        {
            try
            {

                // A missing folder falls back to the directory that contains the entry assembly.
                if (string.IsNullOrEmpty(folderPath))
                {
                    folderPath = Path.GetDirectoryName(GetEntryAssembly().Location);
                }
                // mTracePath is set before any file work, so HandleError reports this folder even
                // if creating the log fails later.
                string _tracePath = Path.Combine(folderPath, Global.STR_LOG_DIR);
                mTracePath = _tracePath;

                try
                {
                    // Failure is ignored here. A folder that cannot be created makes the file
                    // creation below throw, and the outer catch handles that.
                    Directory.CreateDirectory(_tracePath);
                }
                catch (System.Exception) { }

                int nLimitMB = 100; //default
                try
                {
                    // Keeps the 100 MB default when the key is missing (OpenSubKey returns null
                    // and the dereference throws), when the value is absent (GetValue returns the
                    // default), or when the value is not an int (the cast throws).
                    nLimitMB = (int)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Global.STR_REGKEY).GetValue(Global.STR_REGAPPLOGLIMIT, nLimitMB);
                }
                catch { };


                // For example, logName "app" gives <folder>\<log dir>\app plus the configured log
                // extension.
                string sFileName = Path.Combine(_tracePath, logName + Global.STR_LOG_EXT);
                mTraceFileName = sFileName;

                if (!File.Exists(sFileName))
                {
                    // A new log needs no rotation, so the empty file is created and closed right
                    // away for the listener to append to.
                    File.CreateText(sFileName).Close();
                }
                else
                {
                    // bBakTested records that a backup already exists, bBakOK records that it
                    // could be opened for writing, and bLogOK records the same for the current
                    // log.
                    bool bBakTested = false;
                    bool bBakOK = false;

                    bool bLogOK = false;

                    FileInfo fi = new FileInfo(sFileName);
                    try
                    {
                        // Probing with a write open detects a backup that is locked or read-only
                        // before anything is deleted.
                        if (File.Exists(sFileName + Global.STR_BAK_EXT))
                        {
                            bBakTested = true;
                            using (FileStream fs = new FileStream(sFileName + Global.STR_BAK_EXT, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                bBakOK = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        // OpenOrCreate with write access does not truncate, so this only tests
                        // whether the log is writable.
                        using (FileStream fs = new FileStream(sFileName, FileMode.OpenOrCreate, FileAccess.Write))
                        {
                            bLogOK = true;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // The limit is in megabytes, so the default of 100 gives 104,857,600 bytes. A
                    // 150 MB log exceeds it and is rotated, while a 90 MB log is left as is.
                    if (fi.Length > (nLimitMB * 1024 * 1024))
                    {
                        // Nothing is rotated when the current log cannot be opened, because moving
                        // a locked file would fail.
                        if (bLogOK)
                        {
                            // A writable existing backup is deleted first, so the move below does
                            // not collide with it.
                            if ((bBakTested) && (bBakOK))
                            {
                                File.Delete(sFileName + Global.STR_BAK_EXT);
                            }
                            // The move happens when no backup existed or the old one was removed.
                            // If an existing backup was locked, the oversized log stays in place
                            // and keeps growing.
                            if ((!bBakTested) || (bBakOK))
                            {
                                File.Move(sFileName, sFileName + Global.STR_BAK_EXT);
                            }
                        }

                        // Recreates an empty log after a successful move. If the move was skipped
                        // the file still exists, so this does nothing.
                        if (!File.Exists(sFileName))
                        {
                            File.CreateText(sFileName).Close();
                        }
                    }
                }


                //add my trace listener
                AppendTraceListener(new TimestampedTraceListener(sFileName));
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Holds the main logic behind InitTracing() and InitTracing(folder). If an exception
        /// escapes the body, the method calls itself once with the root log location. If that
        /// attempt also fails, the recursion stops because folderPath then equals the root marker.
        /// </summary>
        private static void InitTracing(string folderPath, Assembly entryAssembly)
        {
            try
            {
                string tracePath;

                // The assembly passed in is the one that GetEntryAssembly resolved in the public
                // overloads.
                if (string.IsNullOrEmpty(folderPath))
                {
                    folderPath = Path.GetDirectoryName(entryAssembly.Location);
                }

                // When the root marker is passed, either by a caller or by the retry in the catch
                // block, environment variables in it are expanded and the program-data subfolder
                // is used instead of the log subfolder.
                if (folderPath == Global.STR_LOG_DIR_ROOT)
                {
                    tracePath = Path.Combine(
                        Environment.ExpandEnvironmentVariables(folderPath),
                        Global.STR_PROGDATA_DIR);

                }
                else
                {
                    tracePath = Path.Combine(
                        folderPath,
                        Global.STR_LOG_DIR);
                }
                // Recorded before anything can fail, so HandleError points at this folder even
                // when the retry later moves logging elsewhere.
                mTracePath = tracePath;

                try
                {
                    Directory.CreateDirectory(tracePath);
                }
                catch (System.Exception) { }

                int nLimitMB = 100; //default
                try
                {
                    // The same registry lookup as in the public overload, keeping 100 MB when the
                    // lookup or the cast fails.
                    nLimitMB = (int)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Global.STR_REGKEY).GetValue(Global.STR_REGAPPLOGLIMIT, nLimitMB);
                }
                catch { };


                // Names the log after the assembly file without its extension, so an assembly
                // named Foo.exe logs to Foo plus the log extension.
                string sFileName = Path.Combine(tracePath, Path.GetFileNameWithoutExtension(entryAssembly.Location) + Global.STR_LOG_EXT);
                mTraceFileName = sFileName;

                if (!File.Exists(sFileName))
                {
                    File.CreateText(sFileName).Close();
                }
                else
                {
                    bool bBakTested = false;
                    bool bBakOK = false;

                    bool bLogOK = false;

                    FileInfo fi = new FileInfo(sFileName);
                    try
                    {
                        if (File.Exists(sFileName + Global.STR_BAK_EXT))
                        {
                            bBakTested = true;
                            using (FileStream fs = new FileStream(sFileName + Global.STR_BAK_EXT, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                bBakOK = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        using (FileStream fs = new FileStream(sFileName, FileMode.OpenOrCreate, FileAccess.Write))
                        {
                            bLogOK = true;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // The same size check and rotation as in the public overload: the backup is
                    // replaced only when both files are writable.
                    if (fi.Length > (nLimitMB * 1024 * 1024))
                    {
                        if (bLogOK)
                        {
                            if ((bBakTested) && (bBakOK))
                            {
                                File.Delete(sFileName + Global.STR_BAK_EXT);
                            }
                            if ((!bBakTested) || (bBakOK))
                            {
                                File.Move(sFileName, sFileName + Global.STR_BAK_EXT);
                            }
                        }

                        if (!File.Exists(sFileName))
                        {
                            File.CreateText(sFileName).Close();
                        }
                    }
                }


                //add my trace listener
                AppendTraceListener(new TimestampedTraceListener(sFileName), entryAssembly);
            }
            catch (System.Exception)
            {
                // By this point folderPath has been replaced with the assembly directory when it
                // was empty, so the comparison uses the path that was actually tried.
                if (folderPath == Global.STR_LOG_DIR_ROOT)
                {
                    return;
                }
                // Retries once under the expanded root location, for example when the application
                // directory is not writable.
                InitTracing(Global.STR_LOG_DIR_ROOT, entryAssembly);
            }
        }

        /// <summary>
        /// Attaches the listener and writes the header without an assembly version. The public
        /// InitTracing(folder, logName) uses this overload. Each call adds another listener, so
        /// calling an initializer twice sends every message to both targets.
        /// </summary>
        private static void AppendTraceListener(TraceListener objListener)
        {
            try
            {
                Trace.Listeners.Add(objListener);
                // AutoFlush makes each entry reach the file as soon as it is written, so the log
                // is complete even if the process ends abruptly.
                Trace.AutoFlush = true;

                string sOSVersion = string.Empty;
                sOSVersion = GetOSVersion();

                // The time-zone field is the whole-hour part of the current UTC offset, so an
                // offset of +5:30 is logged as 5.
                Trace.TraceInformation(
                            Global.STR_INFO_BEGIN + sOSVersion + Global.STR_INFO_MACHINE + Environment.MachineName +
                            Global.STR_INFO_DOMAIN + Environment.UserDomainName +
                            Global.STR_INFO_USER + Environment.UserName +
                            Global.STR_INFO_INTERACTIVE + Environment.UserInteractive.ToString() +
                            Global.STR_INFO_CPUS + Environment.ProcessorCount.ToString() +
                            Global.STR_INFO_CLR + Environment.Version?.ToString() +
                            Global.STR_INFO_TIMEZONE + TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours.ToString() +
                            Global.STR_INFO_DST + DateTime.Now.IsDaylightSavingTime().ToString()
                        );

                string sDotNetVersion = string.Empty;
                sDotNetVersion = GetDotNetVersion();
                // The .NET line is written only when the registry scan found something.
                if (!string.IsNullOrEmpty(sDotNetVersion))
                {
                    Trace.TraceInformation(Global.STR_INFO_DOTNET + sDotNetVersion);
                }

            }
            catch
            {
                //do not do anything
            }
        }

        /// <summary>
        /// Same as the overload above, but it appends the entry assembly's file version to the
        /// header. If that attribute is missing, the cast result is null and reading Version
        /// throws, so the catch drops the whole header and only the listener stays attached.
        /// </summary>
        private static void AppendTraceListener(TraceListener objListener, Assembly entryAssembly)
        {
            try
            {
                Trace.Listeners.Add(objListener);
                Trace.AutoFlush = true;

                string sOSVersion = string.Empty;
                sOSVersion = GetOSVersion();

                // The listener is added before this call, so this header is the first entry to
                // reach the new listener.
                Trace.TraceInformation(
                            Global.STR_INFO_BEGIN + sOSVersion + Global.STR_INFO_MACHINE + Environment.MachineName +
                            Global.STR_INFO_DOMAIN + Environment.UserDomainName +
                            Global.STR_INFO_USER + Environment.UserName +
                            Global.STR_INFO_INTERACTIVE + Environment.UserInteractive.ToString() +
                            Global.STR_INFO_CPUS + Environment.ProcessorCount.ToString() +
                            Global.STR_INFO_CLR + Environment.Version?.ToString() +
                            Global.STR_INFO_TIMEZONE + TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours.ToString() +
                            Global.STR_INFO_DST + DateTime.Now.IsDaylightSavingTime().ToString() +
                            Global.STR_INFO_VERSION + ((System.Reflection.AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(entryAssembly, typeof(System.Reflection.AssemblyFileVersionAttribute))).Version
                        );

                string sDotNetVersion = string.Empty;
                sDotNetVersion = GetDotNetVersion();
                if (!string.IsNullOrEmpty(sDotNetVersion))
                {
                    Trace.TraceInformation(Global.STR_INFO_DOTNET + sDotNetVersion);
                }

            }
            catch
            {
                //do not do anything
            }
        }

        /// <summary>
        /// The two helpers run in order on the same string, so the WMI description replaces the one
        /// from OSInfo whenever WMI returns a name.
        /// </summary>
        public static string GetOSVersion()
        {
            string OSVersion = string.Empty;
            // Fills the string only when OSInfo reports a name, and leaves it empty otherwise.
            GetOSVersionFromOSInfo(ref OSVersion);
            // Also falls back to Environment.OSVersion.VersionString when both sources leave the
            // string empty or whitespace.
            GetOSVersionFromWMI(ref OSVersion);
            return OSVersion;
        }

        /// <summary>
        /// Returns a comma-separated list with one item per subkey under the NDP setup key. The
        /// item is the subkey's "Release" value, or the subkey name with ".0" appended when that
        /// value is absent.
        /// </summary>
        public static string GetDotNetVersion()
        {
            string sKeyPath;
            string sBasePath;
            string sDotNetVersion = string.Empty;

           try
            {
                sKeyPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
                // Registry.GetValue takes a full path that starts with the hive name, so the
                // hive's name and a backslash are placed in front of the relative key path.
                sBasePath = Registry.LocalMachine.ToString() + @"\";

                using (Microsoft.Win32.RegistryKey objKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sKeyPath))
                {
                    foreach (string sKeyName in objKey.GetSubKeyNames())
                    {
                        // For example, subkeys "v2.0.50727" and "v4" with no Release values give
                        // "v2.0.50727.0, v4.0". A Release value that is not a string makes the
                        // cast throw, and the catch then returns the items collected so far.
                        string sDotNetVer = (string)Microsoft.Win32.Registry.GetValue(sBasePath + sKeyPath + sKeyName, "Release", sKeyName + ".0");
                        // The first item is assigned directly so the list does not start with a
                        // separator.
                        if (string.IsNullOrEmpty(sDotNetVersion))
                        {
                            sDotNetVersion = sDotNetVer;
                        }
                        else
                        {
                            sDotNetVersion = sDotNetVersion + ", " + sDotNetVer;
                        }
                    }
                }
           }
            catch (Exception)
            {
            }

           return sDotNetVersion;
        }

        /// <summary>
        /// Gets OS Version from WMI.
        /// </summary>
        public static void GetOSVersionFromWMI(ref string OSVersion)
        {
            // Only non-empty WMI output replaces the incoming string. The outer catch forces the
            // Environment fallback whenever anything unexpected fails.
            try
            {
                string sOSName = string.Empty; //WMI name, for additional information
                string sManufacturer = string.Empty;
                string sVersion = string.Empty;
                string sFull = string.Empty;
                string sEdition = string.Empty;

                try
                {
                    // Queries the single operating-system instance for its name, manufacturer,
                    // version and encryption level.
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, manufacturer, Version, EncryptionLevel FROM Win32_OperatingSystem"))
                    {
                        foreach (ManagementObject objOSInfo in searcher.Get())
                        {
                            foreach (PropertyData dataItem in objOSInfo.Properties)
                            {
                                if (string.Compare(dataItem.Name, "Name", true) == 0)
                                {
                                    // Property names are matched case-insensitively. The "as
                                    // string" conversion turns any property whose value is not a
                                    // string into null, and that property is then skipped when the
                                    // text is built.
                                    sOSName = dataItem.Value as string;
                                }
                                else if (string.Compare(dataItem.Name, "Manufacturer", true) == 0)
                                {
                                    sManufacturer = dataItem.Value as string;
                                }
                                else if (string.Compare(dataItem.Name, "Version", true) == 0)
                                {
                                    sVersion = dataItem.Value as string;
                                }
                                else if (string.Compare(dataItem.Name, "EncryptionLevel", true) == 0)
                                {
                                    sEdition = dataItem.Value as string;
                                }
                            }
                            // Stops at the first instance that reports a name, so later instances
                            // cannot overwrite the values.
                            if (!(string.IsNullOrEmpty(sOSName)))
                            {
                                break;                          
                            }
                        }
                        // The name is required. Without it, all the other fields are ignored and
                        // the incoming string is kept.
                        if (!(string.IsNullOrEmpty(sOSName)))
                        {
                            sFull = sOSName;
                            if (!(string.IsNullOrEmpty(sEdition)))
                            {
                                // Builds name, separator, encryption level, separator,
                                // manufacturer, version label and version, leaving out empty
                                // parts.
                                sFull += Global.STR_INFO_LASTSEPARATOR + sEdition;
                            }
                            if (!(string.IsNullOrEmpty(sManufacturer)))
                            {
                                sFull += Global.STR_INFO_LASTSEPARATOR + sManufacturer;
                            }
                            if (!(string.IsNullOrEmpty(sVersion)))
                            {
                                sFull += Global.STR_INFO_VERSION + sVersion;
                            }
                        }
                        else
                        {
                            sFull = string.Empty;
                        }
                    }
                }
                catch (System.Exception)
                {
                    sFull = string.Empty;
                }

                if (!string.IsNullOrEmpty(sFull))
                {
                    OSVersion = sFull;
                }

                // The Trim check treats a whitespace-only result as empty, so the caller never
                // receives a blank description.
                if (string.IsNullOrEmpty(OSVersion) || string.IsNullOrEmpty(OSVersion.Trim()))
                {
                    OSVersion = System.Environment.OSVersion.VersionString;
                }


            }
            catch (System.Exception)
            {
                // Replaces whatever was built earlier, including a value that OSInfo had already
                // supplied.
                OSVersion = System.Environment.OSVersion.VersionString;
            }
        }

        /// <summary>
        /// Gets OS Version from Operating System Version Info helper.
        /// </summary>
        public static void GetOSVersionFromOSInfo(ref string OSVersion)
        {
            // Leaves the ref string untouched when OSInfo reports no name, so GetOSVersionFromWMI
            // can still fill it in.
            string sPlatform = string.Empty;
            string sName = string.Empty;
            string sEdition = string.Empty;
            string sServicePack = string.Empty;

            try
            {
                // GetPlatform swallows its own errors and returns empty, so a failure there only
                // drops the bitness part.
                sPlatform = GetPlatform();
                sName = OSInfo.Name;
                sEdition = OSInfo.Edition;
                sServicePack = OSInfo.ServicePack;

                // Joins name, edition, platform and service pack with the separator, leaving out
                // empty parts. A name with only a platform gives name, separator, platform.
                if (!string.IsNullOrEmpty(sName))
                {
                    OSVersion = sName +
                                (string.IsNullOrEmpty(sEdition) ? string.Empty : Global.STR_INFO_LASTSEPARATOR + sEdition) +
                                (string.IsNullOrEmpty(sPlatform) ? string.Empty : Global.STR_INFO_LASTSEPARATOR + sPlatform) +
                                (string.IsNullOrEmpty(sServicePack) ? string.Empty : Global.STR_INFO_LASTSEPARATOR + sServicePack);
                }
            }
            catch (Exception oException)
            {
                // Writes to whatever listeners are already attached. During initialization that
                // includes the listener added just before the header is built.
                System.Diagnostics.Trace.TraceError(Global.STR_ERROR_GET_OS + oException.ToString());
            }
        }

        /// <summary>
        /// Maps the OSBits result to the 64-bit or 32-bit label. Unknown, any other value, or an
        /// exception all give an empty string.
        /// </summary>
        public static string GetPlatform()
        {
            string platform = string.Empty;
            try
            {
                OSBits.Platform platformOsBits = OSBits.Platform.Unknown;
                OSBits objOSBits = new OSBits();
                platformOsBits = objOSBits.GetPlatform();

                // The two checks are independent, and each known value matches exactly one of
                // them.
                if (platformOsBits != OSBits.Platform.Unknown)
                {
                    if (platformOsBits == OSBits.Platform.X64)
                        platform = Global.STR_INFO_BITEND64;

                    if (platformOsBits == OSBits.Platform.X86)
                        platform = Global.STR_INFO_BITEND32;
                }
            }
            catch(Exception)
            {
            }

            return platform;
        }

        /// <summary>
        /// Sets up a separate log named after the entry assembly plus the given name. It does the
        /// folder, registry limit and rotation steps inline, and writes its own header with the OS
        /// and .NET details. It does not update TraceFileName, and any failure is swallowed.
        /// </summary>
        public static void InitTracingForMO(string MOName)
        {
            //define path
            Assembly EntryAssembly = Assembly.GetEntryAssembly();
            if (EntryAssembly == null)
            {
                //perhaps it is from a page call
                EntryAssembly = Assembly.GetCallingAssembly();

                if (EntryAssembly == null)
                {
                    //something else
                    EntryAssembly = Assembly.GetExecutingAssembly();
                }
            }
            // Computed outside the try, so an assembly with no file location (Location empty) can
            // make GetDirectoryName throw here, where nothing catches it.
            string _tracePath = Path.GetDirectoryName(EntryAssembly.Location);
            try
            {
                string tracePath = Path.Combine(
                    _tracePath,
                    Global.STR_LOG_DIR);

                mTracePath = tracePath;

                try
                {
                    Directory.CreateDirectory(tracePath);
                }
                catch (System.Exception) { }
                int nLimitMB = 100; //default
                try
                {
                    // The same size-limit lookup as the other initializers, with a default of 100
                    // MB.
                    nLimitMB = (int)Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Global.STR_REGKEY).GetValue(Global.STR_REGAPPLOGLIMIT, nLimitMB);
                }
                catch { };

                // For example, assembly Foo.exe with the name "A" gives Foo-A plus the log
                // extension in the log folder.
                string sFileName = Path.Combine(tracePath, Path.GetFileNameWithoutExtension(EntryAssembly.Location) + "-" + MOName + Global.STR_LOG_EXT);

                //prepare file
                if (!File.Exists(sFileName))
                {
                    File.CreateText(sFileName).Close();
                }
                else
                {
                    bool bBakTested = false;
                    bool bBakOK = false;

                    bool bLogOK = false;

                    FileInfo fi = new FileInfo(sFileName);
                    try
                    {
                        if (File.Exists(sFileName + Global.STR_BAK_EXT))
                        {
                            bBakTested = true;
                            using (FileStream fs = new FileStream(sFileName + Global.STR_BAK_EXT, FileMode.OpenOrCreate, FileAccess.Write))
                            {
                                bBakOK = true;
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    try
                    {
                        using (FileStream fs = new FileStream(sFileName, FileMode.OpenOrCreate, FileAccess.Write))
                        {
                            bLogOK = true;
                        }
                    }
                    catch (Exception)
                    {
                    }

                    if (fi.Length > (nLimitMB * 1024 * 1024))
                    {
                        if (bLogOK)
                        {
                            if ((bBakTested) && (bBakOK))
                            {
                                File.Delete(sFileName + Global.STR_BAK_EXT);
                            }
                            if ((!bBakTested) || (bBakOK))
                            {
                                File.Move(sFileName, sFileName + Global.STR_BAK_EXT);
                            }
                        }

                        if (!File.Exists(sFileName))
                        {
                            File.CreateText(sFileName).Close();
                        }
                    }
                }

                //add my trace listener
                TimestampedTraceListener objToFileListener = new TimestampedTraceListener(sFileName);
                // Added alongside any listeners that are already attached, so messages from the
                // whole process also go to this file.
                Trace.Listeners.Add(objToFileListener);
                Trace.AutoFlush = true;

                string sPlatform = string.Empty;
                string sName = string.Empty;
                string sEdition = string.Empty;
                string sServicePack = string.Empty;
                string sOSVersion = string.Empty;

                // Repeats the GetOSInfo and WMI logic inline. The OSInfo text is built first, a
                // non-empty WMI caption replaces it, and Environment.OSVersion is the last
                // fallback.
                try
                {
                    sPlatform = string.Empty;
                    sName = string.Empty;
                    sEdition = string.Empty;
                    sServicePack = string.Empty;

                    OSBits.Platform platformOsBits = OSBits.Platform.Unknown;
                    OSBits objOSBits = new OSBits();
                    platformOsBits = OSBits.Platform.Unknown;
                    platformOsBits = objOSBits.GetPlatform();

                    if (platformOsBits != OSBits.Platform.Unknown)
                    {
                        if (platformOsBits == OSBits.Platform.X64)
                            sPlatform = Global.STR_INFO_BITEND64;

                        if (platformOsBits == OSBits.Platform.X86)
                            sPlatform = Global.STR_INFO_BITEND32;
                    }

                    sName = OSInfo.Name;
                    sEdition = OSInfo.Edition;
                    sServicePack = OSInfo.ServicePack;

                    if (!string.IsNullOrEmpty(sName))
                    {
                        // Left empty when OSInfo reports no name, so the Trim check below then
                        // falls back to Environment.OSVersion unless WMI supplies a caption.
                        sOSVersion = sName +
                                    (string.IsNullOrEmpty(sEdition) ? string.Empty : Global.STR_INFO_LASTSEPARATOR + sEdition) +
                                    (string.IsNullOrEmpty(sPlatform) ? string.Empty : Global.STR_INFO_LASTSEPARATOR + sPlatform) +
                                    (string.IsNullOrEmpty(sServicePack) ? string.Empty : Global.STR_INFO_LASTSEPARATOR + sServicePack);
                    }

                    string sOSName = string.Empty; //WMI name, for additional information
                    string sOSCaption = string.Empty;   //WMI CAPTION, to construct our name
                    string sManufacturer = string.Empty;
                    string sVersion = string.Empty;
                    string sEditionOS = string.Empty;

                    try
                    {
                        using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, manufacturer, Version, EncryptionLevel FROM Win32_OperatingSystem"))
                        {
                            foreach (ManagementObject objOSInfo in searcher.Get())
                            {
                                foreach (PropertyData dataItem in objOSInfo.Properties)
                                {
                                    if (string.Compare(dataItem.Name, "Name", true) == 0)
                                    {
                                        sOSName = dataItem.Value as string;
                                    }
                                    else if (string.Compare(dataItem.Name, "Manufacturer", true) == 0)
                                    {
                                        sManufacturer = dataItem.Value as string;
                                    }
                                    else if (string.Compare(dataItem.Name, "Version", true) == 0)
                                    {
                                        sVersion = dataItem.Value as string;
                                    }
                                    else if (string.Compare(dataItem.Name, "EncryptionLevel", true) == 0)
                                    {
                                        sEditionOS = dataItem.Value as string;
                                    }
                                }
                                if (!(string.IsNullOrEmpty(sOSName)))
                                {
                                    break;
                                }
                            }
                            if (!(string.IsNullOrEmpty(sOSName)))
                            {
                                sOSCaption = sOSName;
                                if (!(string.IsNullOrEmpty(sEditionOS)))
                                {
                                    sOSCaption += Global.STR_INFO_LASTSEPARATOR + sEditionOS;
                                }
                                if (!(string.IsNullOrEmpty(sManufacturer)))
                                {
                                    sOSCaption += Global.STR_INFO_LASTSEPARATOR + sManufacturer;
                                }
                                if (!(string.IsNullOrEmpty(sVersion)))
                                {
                                    sOSCaption += Global.STR_INFO_VERSION + sVersion;
                                }
                            }
                            else
                            {
                                sOSCaption = string.Empty;
                            }
                        }
                    }
                    catch (System.Exception)
                    {
                        sOSCaption = string.Empty;
                    }

                    // A WMI caption takes precedence over the OSInfo text whenever one was built.
                    if (!string.IsNullOrEmpty(sOSCaption))
                    {
                        sOSVersion = sOSCaption;
                    }

                    if (string.IsNullOrEmpty(sOSVersion.Trim()))
                    {
                        sOSVersion = Environment.OSVersion.VersionString;
                    }

                }
                catch (System.Exception)
                {
                    sOSVersion = Environment.OSVersion.VersionString;
                }

                // A missing file-version attribute makes this throw. The outer catch then swallows
                // it, which also skips the .NET scan below while the listener stays attached.
                Trace.TraceInformation(
                            Global.STR_INFO_BEGIN + sOSVersion + Global.STR_INFO_MACHINE + Environment.MachineName +
                            Global.STR_INFO_DOMAIN + Environment.UserDomainName +
                            Global.STR_INFO_USER + Environment.UserName +
                            Global.STR_INFO_INTERACTIVE + Environment.UserInteractive.ToString() +
                            Global.STR_INFO_CPUS + Environment.ProcessorCount.ToString() +
                            Global.STR_INFO_CLR + Environment.Version?.ToString() +
                            Global.STR_INFO_TIMEZONE + TimeZoneInfo.Local.GetUtcOffset(DateTime.Now).Hours.ToString() +
                            Global.STR_INFO_DST + DateTime.Now.IsDaylightSavingTime().ToString() +
                            Global.STR_INFO_VERSION + ((System.Reflection.AssemblyFileVersionAttribute)Attribute.GetCustomAttribute(EntryAssembly, typeof(System.Reflection.AssemblyFileVersionAttribute))).Version
                        );

                string sDotNetVersion = string.Empty;
                
                try
                {
                    string sKeyPath;
                    string sBasePath;

                    sKeyPath = @"SOFTWARE\Microsoft\NET Framework Setup\NDP\";
                    sBasePath = Registry.LocalMachine.ToString() + @"\";

                    // The same NDP subkey scan as GetDotNetVersion, including the name plus ".0"
                    // fallback for missing Release values.
                    using (Microsoft.Win32.RegistryKey objKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(sKeyPath))
                    {
                        foreach (string sKeyName in objKey.GetSubKeyNames())
                        {
                            string sDotNetVer = (string)Microsoft.Win32.Registry.GetValue(sBasePath + sKeyPath + sKeyName, "Release", sKeyName + ".0");
                            if (string.IsNullOrEmpty(sDotNetVersion))
                            {
                                sDotNetVersion = sDotNetVer;
                            }
                            else
                            {
                                sDotNetVersion = sDotNetVersion + ", " + sDotNetVer;
                            }
                        }
                    }
                    
                    // Unlike AppendTraceListener, this writes the .NET line even when the list is
                    // empty. If the scan throws, the line is not written at all.
                    Trace.TraceInformation(Global.STR_INFO_DOTNET + sDotNetVersion);

                }
                catch (Exception)
                {
                }


            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// Combines the unhandled-error text and the trace-file hint into one format string for
        /// HandleError, used when a trace folder is known.
        /// </summary>
        public static string STR_ERR_UNHANDLEDEXCEPTION
        {
            get 
            {
                return Global.STR_ERR_UNHANDLED + System.Environment.NewLine + Global.STR_ERR_UNHANDLED_TRACE_FILE; 
            }
        }

        public static string STR_ERROR_WORD
        {
            get 
            { 
                return Global.STR_ERROR; 
            }
        }

        /// <summary>
        /// The format string HandleError uses when no trace folder has been recorded yet.
        /// </summary>
        public static string STR_ERR_UNHANDLEDEXCEPTION_SHORT
        {
            get 
            {
                return Global.STR_ERR_UNHANDLED_RESTART + System.Environment.NewLine + Global.STR_ERR_UNHANDLED_RESTART_ADDED;
            }
        }

        /// <summary>
        /// Formats a message, writes it and the stack trace as errors to every attached listener,
        /// and optionally shows it in a modal box. A null exception throws at ex.Message before
        /// anything is traced.
        /// </summary>
        public static string HandleError(IWin32Window owner, bool ShowMessageBox, System.Exception ex)
        {
            //Handle message box and tracing with exception information
            string sHandleError=string.Empty;
            // mTracePath is empty until an initializer has run. In that case the short text gets
            // only the exception message as argument {0}. Otherwise the folder is {0} and the
            // message is {1}.
            if (string.IsNullOrEmpty(mTracePath))
                sHandleError = string.Format(STR_ERR_UNHANDLEDEXCEPTION_SHORT, ex.Message);
            else
                sHandleError = string.Format(STR_ERR_UNHANDLEDEXCEPTION, mTracePath, ex.Message);
            
            // The stack trace is written as a separate entry, and it can be null for an exception
            // that was never thrown.
            System.Diagnostics.Trace.TraceError(sHandleError);
            System.Diagnostics.Trace.TraceError(ex.StackTrace);

            // A null owner shows the box without a parent window.
            if (ShowMessageBox)
            {
                MessageBox.Show(owner, sHandleError, STR_ERROR_WORD, System.Windows.Forms.MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            // The formatted text is returned whether or not the box was shown, so callers can
            // reuse it.
            return sHandleError;
        }
        public static void TraceInformation(TraceLevel level, string message)
        {
            // TraceLevel runs Off=0, Error=1, Warning=2, Info=3, Verbose=4. With the default Info
            // threshold, a Warning message is written and a Verbose one is dropped. Either way the
            // entry is written at information severity.
            if (mTraceLevel >= level)
                Trace.TraceInformation(message);
        }

        /// <summary>
        /// The same threshold check as above. Formatting is left to Trace.TraceInformation, so it
        /// is skipped when the message is filtered out.
        /// </summary>
        public static void TraceInformation(TraceLevel level, string format, params object[] args)
        {
            if (mTraceLevel >= level)
                Trace.TraceInformation(format, args);
        }
    }

}

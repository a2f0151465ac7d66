/*
 * Shared helpers for the tracker's UI and data files. They cover an organizational-unit browse
 * dialog, report templates kept under the product data folder, SMTP setting checks that send a
 * test message, and creation of default data files. GetDataPath and GetVersionFolder build every
 * template location: the data folder joined with a subfolder, each created on demand. A missing
 * template file is written with the default template text from the localized resources, so later
 * reads find a file. Default data files are created under a global named mutex for each file, so
 * several processes can start at the same time without creating the same file twice.
 */
using Ellavan.IUT.Library.Factories;
using Ellavan.PEA.Library.Factories;
using PrivaLio;
using PrivaLio.TaskScheduler;
using PrivaLio.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using static PrivaLio.DsBrowseForContainer;
using sessioninterfaces;

namespace Ellavan.IUT.Library
{

    public static class SharedFuncs
    {
        #region Nested Types

        /// <summary>
        /// Within these helpers, only Manager gets its own template file; every other value selects
        /// the general template file.
        /// </summary>
        public enum TemplateType
        {
            Administrator,
            Manager,
            TemplateReport,
            Preview,
            Trace,
            Collect
        }        

        #endregion

        

        /// <summary>
        /// Returns the cn of the container the user picks, or an empty string when the dialog is
        /// cancelled or the object lacks distinguishedName or cn. Any exception is traced and also
        /// gives an empty string. The chosen path is read back with a base-scope search limited to
        /// domain, organizational-unit and container objects, so only the selected object itself is
        /// checked.
        /// </summary>
        public static string SelectOu(IWin32Window wnd, string rootDomain)
        {
            string result = string.Empty;
            DSBrowseInfo bi;
            SearchResult sr;
            try
            {
                string adPath = string.Empty;
                bi = new DSBrowseInfo();
                bi.dlgOwner = wnd.Handle;
                bi.flags = 0x1000000;

                // With no root domain, extra flag bits are added to the dialog flags; otherwise
                // the root path is passed to the dialog as an unmanaged string copy.
                if (string.IsNullOrEmpty(rootDomain))
                    bi.flags |= 0x90000;
                else
                    bi.rootPath = System.Runtime.InteropServices.Marshal.StringToHGlobalAuto(rootDomain);

                int fres = PrivaLio.DsBrowseForContainer.ShowDialog(ref bi, out adPath);
                System.Diagnostics.Trace.TraceInformation("DS Browse for Folder Result : " + adPath);
                // Only a dialog result of 1 together with a non-empty path leads to the directory
                // lookup.
                if ((fres == 1) && !string.IsNullOrEmpty(adPath))
                {
                    var tmpDirEntry = LdapFactory.GetDirectoryEntry(adPath);
                    string[] propsToLoad = new string[] { "cn", "ou", "distinguishedName", "RDN" };
                    DirectorySearcher ds = new DirectorySearcher(tmpDirEntry,
                        "(|(objectclass=domainDNS)(objectclass=organizationalUnit)(objectclass=container))",
                        propsToLoad,
                        SearchScope.Base);
                    sr = ds.FindOne();

                    if (sr != null && sr.Properties.Contains("distinguishedName") && sr.Properties.Contains("cn"))
                        result = sr.Properties["cn"][0].ToString();
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Failed to browse organizational units, error: " + ex.Message);
                System.Diagnostics.Trace.TraceError("StackTrace   : " + ex.StackTrace);
            }
            return result;
        }

        /// <summary>
        /// Without the full version, the default template text is returned and no file is touched.
        /// With the full version, Manager reads the manager template file and every other type
        /// reads the general one, both in the template folder, which is created if needed. A
        /// missing file is first written with the default text, and that same text is returned.
        /// </summary>
        public static string GetReportTemplateVersionBased(bool isFullVersion, string templateFolder, TemplateType templateType)
        {
            if (isFullVersion)
            {
                string templateFile = SharedFuncs.GetVersionFolder(templateFolder, true);
                if (templateType == TemplateType.Manager)
                    templateFile = System.IO.Path.Combine(templateFile, LocalizedStrings.GetLocalizedString33());
                else
                    templateFile = System.IO.Path.Combine(templateFile, LocalizedStrings.GetLocalizedString32());

                if (!System.IO.File.Exists(templateFile))
                {
                    System.IO.File.WriteAllText(templateFile, LocalizedStrings.GetLocalizedString31());
                    return LocalizedStrings.GetLocalizedString31();
                }
                return System.IO.File.ReadAllText(templateFile);
            }
            return LocalizedStrings.GetLocalizedString31();
        }

        public static string GetDefaultReportTemplate()
        {
            return LocalizedStrings.GetLocalizedString31();
        }

        /// <summary>
        /// Without the full version of the "IUT_MAIL_REPORT" feature, a warning is shown and
        /// nothing else happens. Otherwise the general template file is created with the default
        /// text if it is missing, then opened in the editor dialog, modal to wnd. Errors are traced
        /// and not rethrown.
        /// </summary>
        public static void Template(IWin32Window wnd, string templateFolder)
        {
            string fileName; 
            try
            {
                if (!AD_Utils.IsFullVersion("IUT_MAIL_REPORT"))
                {
                    System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString25(), LocalizedStrings.GetLocalizedString10(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }

                string baseFolder = GetVersionFolder(templateFolder, true);
                fileName = Path.Combine(baseFolder, LocalizedStrings.GetLocalizedString32());
                if (!File.Exists(fileName))
                {
                    var sw = new FileInfo(fileName).CreateText();
                    sw.Write(LocalizedStrings.GetLocalizedString31());
                    sw.Close();
                }

                new CTemplateEditorDlg(fileName).ShowDialog(wnd);
            }
            catch (Exception ex)
            {
                Trace.TraceError("Failed to open custom template dialog: " + ex.Message);
                Trace.TraceError("StackTrace      : " + ex.StackTrace);
            }
        }


        public static string CreateProgress()
        {
            return Shared_Methods.GetProviderVariable(eSessionProvider.espIUT);
        }

        public static string GetDataPath()
        {
            return GetDataPath(false);
        }

        /// <summary>
        /// Returns the product data folder and creates it only when create is true; with false the
        /// path may not exist yet.
        /// </summary>
        public static string GetDataPath(bool create)
        {
            var folder = Ellavan.IUT.Library.Globals.ProductDataFolder;
            if (create)
            {
                if (!Directory.Exists(folder))
                    Directory.CreateDirectory(folder);
            }

            return folder;
        }

        /// <summary>
        /// Joins the data folder with the subfolder, for example data folder D and "T" give D\T. If
        /// folderPath is rooted, Path.Combine returns folderPath alone. The folder is created only
        /// when createIfNone is true.
        /// </summary>
        private static string GetVersionFolder(string folderPath, bool createIfNone)
        {
            string fullPath = Path.Combine(GetDataPath(createIfNone), folderPath);
            if (createIfNone)
            {
                if (!Directory.Exists(fullPath))
                    Directory.CreateDirectory(fullPath);
            }

            return fullPath;
        }

        /// <summary>
        /// The checks run in order: recipients, sender, server, then port. Each failure shows its
        /// own message box and returns before any mail is sent. The port must parse as an int and
        /// fall between 1 and 65535: "abc" fails the parse, "0" fails the range check, "25" passes.
        /// The original port string is what gets passed on to VerifyMail.
        /// </summary>
        public static void Verify(string admins, string smtpuser, string smtpserver, string smtpport, bool auth, string userName, string userPwd, bool ssl, bool sslImplicit)
        {
            if (string.IsNullOrEmpty(admins))
            {
                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString21());
                return;
            }
            string sFrom = smtpuser;
            if (string.IsNullOrEmpty(sFrom))
            {
               
                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString20());
                return;
            }

            if (string.IsNullOrEmpty(smtpserver))
            {
                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString22());
                return;
            }
            int port = -1;
            if (!int.TryParse(smtpport, out port))
            {

                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString26(), LocalizedStrings.GetLocalizedString24(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (port < 1 || port > 65535)
            {
                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString27(), LocalizedStrings.GetLocalizedString24(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // A wait cursor is shown during the send. It is restored afterwards on both paths,
            // because any exception is caught and reported in a message box.
            var cur = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            string msgstr;
            try
            {
                VerifyMail.Verify(admins, smtpserver, smtpport, sFrom, LocalizedStrings.GetLocalizedString15(),
                    userName, userPwd, ssl, sslImplicit);
            }
            catch (Exception ex)
            {
                msgstr = ex.Message;
                if (ex.InnerException != null)
                    msgstr += @" \n" + ex.InnerException.Message;
                System.Windows.Forms.MessageBox.Show($"Failed to send test email message: {msgstr}",
                    LocalizedStrings.GetLocalizedString15(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Cursor.Current = cur;
        }

        /// <summary>
        /// Runs the same checks as the overload above, then sends the test message through
        /// MailVerify without credentials or SSL options.
        /// </summary>
        public static void Verify(string admins, string smtpuser, string smtpserver, string smtpport)
        {
            if (string.IsNullOrEmpty(admins))
            {
                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString21());
                return;
            }
            string sFrom = smtpuser;
            if (string.IsNullOrEmpty(sFrom))
            {
                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString20());
                return;
            }

            if (string.IsNullOrEmpty(smtpserver))
            {
                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString22());
                return;
            }
            int port = -1;

            if (!int.TryParse(smtpport, out port))
            {
                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString26(), LocalizedStrings.GetLocalizedString24(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (port < 1 || port > 65535)
            {
                System.Windows.Forms.MessageBox.Show(LocalizedStrings.GetLocalizedString27(), LocalizedStrings.GetLocalizedString24(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            var cur = Cursor.Current;
            Cursor.Current = Cursors.WaitCursor;
            string msgstr;
            try
            {
                VerifyMail.MailVerify(admins, smtpserver, smtpport, sFrom, LocalizedStrings.GetLocalizedString15());
            }
            catch (Exception ex)
            {
                msgstr = ex.Message;
                if (ex.InnerException != null)
                    msgstr += @" \n" + ex.InnerException.Message;
                System.Windows.Forms.MessageBox.Show($"Failed to send test email message: {msgstr}",
                    LocalizedStrings.GetLocalizedString15(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            Cursor.Current = cur;
        }

        /// <summary>
        /// Creates the product data directory first, so each file created afterwards has a parent
        /// folder, then handles the files one by one.
        /// </summary>
        public static void CheckOrCreateFiles(IEnumerable<string> filesList)
        {
            if (!System.IO.Directory.Exists(Globals.ProductDataPath))
                System.IO.Directory.CreateDirectory(Globals.ProductDataPath);

            foreach (string file in filesList)
                CheckOrCreateFilesSafe(file);
        }

        /// <summary>
        /// The mutex name is a fixed prefix plus the file name, so callers for the same file wait
        /// on each other while different files do not. The access rule lets everyone open the
        /// mutex, which lets processes under other accounts share it. An existing file is left
        /// untouched. A new file gets the resource string named after the file without its
        /// extension, so "x.txt" reads resource "x". If that resource is missing, the file is
        /// created empty.
        /// </summary>
        public static void CheckOrCreateFilesSafe(string file)
        {
            Mutex globalMutex = null;

            string mutexId = $"Global\\{{DAD563FD-53DF-400C-9ADG-0C6CBCCA2790}}{file}";
            MutexSecurity mutexSecurity = new MutexSecurity();
            mutexSecurity.AddAccessRule(new MutexAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), MutexRights.FullControl, AccessControlType.Allow));
            try
            {
                bool isNewMutex;
                globalMutex = new Mutex(false, mutexId, out isNewMutex, mutexSecurity);
                try
                {
                    // Blocks with no timeout until the mutex for this file is free, so the check
                    // and the creation act as one step for all processes that use it.
                    globalMutex.WaitOne();
                    string file2Create = Path.Combine(Globals.ProductDataPath, file);
                    if (!System.IO.File.Exists(file2Create))
                    {
                        using (var sw = File.CreateText(file2Create))
                        {
                            sw.Write(LocalizedStrings.GetResourceManager().GetString(Path.GetFileNameWithoutExtension(file)));
                            sw.Flush();
                        }
                    }
                }
                finally
                {
                    // Released in a finally block, so the next waiter is not blocked when file
                    // creation throws.
                    globalMutex.ReleaseMutex();
                }
            }
            finally
            {
                globalMutex?.Close();
            }
        }

        public static string UnEscape(string input)
        {
            // Only the &lt; and &gt; entities are decoded. A null input gives an empty string.
            return string.IsNullOrEmpty(input) ? string.Empty : input.Replace("&lt;", "<").Replace("&gt;", ">");
        }
    }
}

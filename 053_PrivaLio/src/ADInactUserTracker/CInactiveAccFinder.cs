/*
 * Finds domain accounts that have not logged on for a set number of days, and runs follow-up
 * actions on chosen accounts. CollectUsers loads filter lists, resolves the domain and its
 * controllers, and runs one count query against the domain root. It then queues AddUsersThisDC on
 * the thread pool for each controller and polls every two seconds until every controller has
 * counted itself as finished. Workers share the htUsers table (keyed by sAMAccountName, keeping
 * the record with the latest logon time), the failed-controller list and the static counters,
 * mostly under lock(this). DisableAccount, DeleteAccount, SetRandomPasswAccount and MoveToOU build
 * their LDAP paths from domainLDAP, which only CollectUsers fills, so they need a collection to
 * have run on the same instance first.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using System.Runtime.InteropServices;

#endregion

namespace PrivaLio.ADInactUserTracker
{
    /// <summary>
    /// Класс, содержит методы, для получения списка неактивных пользователей домена
    /// </summary>
    public class CInactiveAccFinder
    {
        /// <summary>
        /// Флаг, указывает на функциональную возможность отчета
        /// </summary>
        public bool FullVersion;
        /// <summary>
        /// Флаг, указывает на включение фильтра по OU
        /// </summary>
        public bool CheckingOUflg;

        #region Переменные и настройки

        /// <summary>
        /// Read from the MaxThreads registry value (default 15) only when FullVersion is on;
        /// SetRandomPasswAccount passes it to AD_Utils.GeneratePassword.
        /// </summary>
        private int MaxThreads;
        /// <summary>
        /// Overwritten from the PageSize registry value on every CollectUsers call; each worker
        /// copies it under lock(this) before configuring its own searcher.
        /// </summary>
        public int pageSize = 1000;
        /// <summary>
        /// Seconds, not milliseconds: it is turned into TimeSpan(0, 0, n), so the default 1200
        /// gives a 20-minute client timeout for each search.
        /// </summary>
        public int nSearchTimeout = 1200;
        /// <summary>
        /// Set from the ExtProp registry DWORD, where any nonzero value means true; when true,
        /// workers store a computer account's operatingSystem in the manager slot of its record.
        /// </summary>
        private bool bExtProp;
        /// <summary>
        /// Backs isCanceled; DoCancel reads it and turns a pending cancel into DownAllThreads plus
        /// an exception.
        /// </summary>
        private bool _CanceledFlag;
        /// <summary>
        /// Filled by AD_Utils.GetDomainParameters inside CollectUsers and appended to the DC name
        /// in every account-action path, so it stays empty until a collection has run.
        /// </summary>
        private string domainLDAP = string.Empty; // путь к домену
        private string DomainName = string.Empty;
        /// <summary>
        /// Report template passed to CustomMailReportIUT in each worker; the property names it
        /// yields decide which attributes are loaded and copied into each record's Props.
        /// </summary>
        private string strTemplateReport = string.Empty;
        /// <summary>
        /// Message of the ApplicationException thrown by DoCancel; the worker's COMException branch
        /// also tests it.
        /// </summary>
        private string CancelErr = "Cancel";
        /// <summary>
        /// A value of -1 means no worker has yet stored its search count; the first worker to
        /// finish FindAll sets both this and DCUsersCount, and CollectUsers resets it to -1 before
        /// queuing.
        /// </summary>
        private int bDCUserCount = -1;
        /// <summary>
        /// Turns on per-record tracing in the workers and per-pass counter tracing in the monitor
        /// loop, which can be very verbose for large domains.
        /// </summary>
        public bool LogWrite;
        public bool isCanceled
        {
            get { return _CanceledFlag; }
            set { _CanceledFlag = value; }
        }
        public System.Collections.ArrayList al_DCFailed = new System.Collections.ArrayList(); // список контроллеров домена с которыми случились ошибки
        /// <summary>
        /// One Info per controller, at the same index as the controller in the DC list;
        /// DCStartThread marks entries already queued, so the monitor loop never queues a
        /// controller twice.
        /// </summary>
        public ArrayList infoDC = new ArrayList();
        /// <summary>
        /// Shared result table keyed by sAMAccountName; every worker writes to it through
        /// Info.lstUsers under lock(this), and CollectUsers empties it after copying the inactive
        /// accounts out.
        /// </summary>
        public Hashtable htUsers = new Hashtable();
        /// <summary>
        /// When null, workers skip their DownAllThreads checks and the monitor loop skips DoCancel,
        /// so a cancel is noticed only in the initial wait and the final filtering loop.
        /// </summary>
        public ProgressBarF pbar = null;
        /// <summary>
        /// Holds the last error text; workers and action methods overwrite it, so after a false
        /// return it describes only the most recent failure.
        /// </summary>
        public string sLastError = string.Empty;
        /// <summary>
        /// Both values come from i_basAD.ObjectCategory and serve twice: as objectCategory terms in
        /// search filters and as the strings each result's objectCategory is compared against to
        /// classify it as user or computer.
        /// </summary>
        private string strAccType = i_basAD.ObjectCategory[0];
        private string strAccTypeComp = i_basAD.ObjectCategory[1];
        /// <summary>
        /// When set, DeleteAccount retries a failed child removal with DeleteTree on the account
        /// entry.
        /// </summary>
        private bool _DelTree;
        public bool DeleteTree
        {
            get { return _DelTree; }
            set { _DelTree = value; }
        }
        public CInactiveAccFinder()
        {
        }
        #endregion
        /// <summary>
        /// Static, so they are shared by every instance. DCThreadFinished counts workers that have
        /// exited by any path. DCUsersCount holds the expected records per controller. iUsers is
        /// the progress counter summed over all controllers. DCCountsRegKey is the thread-pool cap
        /// and the limit on the first batch of queued workers.
        /// </summary>
        public static int DCThreadFinished = 0, DCUsersCount = 0, iUsers = 0, DCCountsRegKey = 0;
        /// <summary>
        /// Raised by DoCancel and polled by workers (only when a progress bar is attached) so that
        /// running searches stop early.
        /// </summary>
        public static bool DownAllThreads = false;
        /// <summary>
        /// HKLM subkey from which CollectUsers reads PageSize, SearchTimeout, ExtProp, DCCount and
        /// MaxThreads; a missing key means defaults for all of them.
        /// </summary>
        public static string DCPathRegKey = "SOFTWARE\\Ellavan Auditor";
        /// <summary>
        /// Each worker sets this first thing, without a lock; CollectUsers waits for it before
        /// entering the monitor loop and then clears it.
        /// </summary>
        public static bool StartFlag = false;

        #region Методы класса
        /// <summary>
        /// Копирует строки коллекции, пропуская пустые строки и строки-комментарии.
        /// </summary>
        /// <param name="a">Коллекция строк</param>
        /// <param name="b">Коллекция после проверки</param>
        private void FillArray(ArrayList a, ArrayList b)
        {
            // b is cleared first, so it ends up holding only the filtered copy: ["HOST1", "#note",
            // "", "HOST2"] gives ["HOST1", "HOST2"]. The '#' test runs on the untrimmed string, so
            // a line such as "  #x" is kept.
            string temp = default(string);
            b.Clear();
            foreach (string record in a)
            {
                temp = record;
                if (temp.StartsWith("#"))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(temp))
                {
                    b.Add(temp);
                }
            }
        }

        /// <summary>
        /// Начитка файла в коллекцию, файл ищется в директории сборки приложения,
        /// если не найден - создается пустой
        /// </summary>
        /// <param name="al">коллекция, в которую начитывается файл</param>
        /// <param name="fileName">Имя файла относительно директории сборки</param>
        public void DownloadFileToArrlist(ArrayList al, string fileName)
        {
            string l1;
            string line, dllPath;
            // GetEntryAssembly is null when there is no managed entry point, so the calling and
            // then the executing assembly serve as fallbacks for finding the application folder.
            Assembly a = Assembly.GetEntryAssembly();
            if (a == null)
            {
                //если web-метод, то null Assembly.GetEntryAssembly();
                a = Assembly.GetCallingAssembly();
                if (a == null)
                {
                    a = Assembly.GetExecutingAssembly();
                }
            }
            dllPath = string.Empty;
            // The folder is found by cutting the manifest module's file name off the end of
            // Location: "C:\App\tool.exe" with module "tool.exe" gives "C:\App\". If Location does
            // not end with that name, dllPath stays empty and fileName is resolved against the
            // current directory.
            if (a.Location.EndsWith(a.ManifestModule.Name))
            {
                int i = a.Location.LastIndexOf(a.ManifestModule.Name);
                dllPath = a.Location.Remove(i, a.ManifestModule.Name.Length);
            }
            // fileName is appended as given, so "./InactUsrTracker/hiddenUsers.txt" becomes
            // "C:\App\./InactUsrTracker/hiddenUsers.txt", which the file APIs accept.
            l1 = dllPath + fileName;
            if (!System.IO.File.Exists(l1))
            {
                // A missing file is created empty so the read below yields an empty list;
                // File.CreateText does not create folders, so the InactUsrTracker folder must
                // already exist.
                File.CreateText(l1).Close();
            }
            FileStream fin = new FileStream(l1, FileMode.Open, FileAccess.Read);
            Trace.TraceInformation(fileName + " file path: {0}");
            StreamReader reader = new StreamReader(fin);
            // Runs until ReadLine returns null at end of file; the closing null is traced once as
            // an empty line before the loop exits.
            do
            {
                line = reader.ReadLine();
                // Skips null, all-whitespace and comment lines, judging comments after leading
                // whitespace is trimmed; kept lines are added untrimmed, and al is not cleared, so
                // repeated calls append.
                if (!string.IsNullOrEmpty(line) && line.TrimStart().Length > 0 && line.TrimStart()[0] != '#')
                {
                    al.Add(line);
                }
                Trace.TraceInformation("line: " + line);
            } while (line != null);
        }
        /// <summary>
        /// сбор учетных записей
        /// </summary>
        /// <param name="pBar">ProgressBar</param>
        /// <param name="ti">Параметры задачи</param>
        /// <param name="lstUsers">Коллекция записей</param>
        /// <param name="lstFailedDC">Коллекция ошибок</param>
        /// <returns>бул</returns>
        public bool CollectUsers(ProgressBarF pBar, CTaskInfo ti, System.Collections.ArrayList lstUsers, System.Collections.ArrayList lstFailedDC, bool FullVersion, string reportTemplate)
        {
            // The options go into fields because the pool threads started by the other overload
            // read FullVersion, strTemplateReport and pbar from this instance rather than from
            // parameters.
            this.FullVersion = FullVersion;
            this.strTemplateReport = reportTemplate;
            this.pbar = pBar;
            return CollectUsers(ti, lstUsers, lstFailedDC);
        }
        /// <summary>
        /// сбор учетных записей
        /// </summary>
        /// <param name="ti">Параметры задачи</param>
        /// <param name="lstUsers">Коллекция записей</param>
        /// <param name="lstFailedDC">Коллекция ошибок</param>
        /// <returns>бул</returns>
        public bool CollectUsers(CTaskInfo ti, System.Collections.ArrayList lstUsers, System.Collections.ArrayList lstFailedDC)
        {
            if (pbar != null)
            {
                pbar.ShowTitle("Init collection");
                pbar.ShowProgress(0, string.Empty);
            }
            // hFilter holds wildcard account names to hide, DomainFltr holds controller names to
            // leave out, and the third list holds wildcard path patterns whose accounts never
            // reach the final report.
            ArrayList hFilter = new ArrayList();
            ArrayList DomainFltr = new ArrayList();
            ArrayList lstDomainPartsForIgnForReport = new ArrayList();
            string objFilter = string.Empty;
            try
            {
                // FullVersion reads all three lists from files next to the application; otherwise
                // a fixed list of account names is hidden, and no controllers or paths are
                // excluded.
                if (FullVersion)
                {
                    DownloadFileToArrlist(hFilter, "./InactUsrTracker/hiddenUsers.txt");
                    DownloadFileToArrlist(DomainFltr, "./InactUsrTracker/Exceptions.txt");
                    DownloadFileToArrlist(lstDomainPartsForIgnForReport, "./InactUsrTracker/WhiteList.txt");
                    ArrayList tmpFltr = new ArrayList();
                    // FillArray repeats the blank and '#' tests; when it drops nothing the entries
                    // are upper-cased in place, otherwise the list is rebuilt from the filtered
                    // copy. Either way DomainFltr ends up upper case to match the upper-cased
                    // controller names below.
                    FillArray(DomainFltr, tmpFltr);
                    if (DomainFltr.Count == tmpFltr.Count)
                    {
                        for (int i = 0; i < DomainFltr.Count; i++)
                        {
                            DomainFltr[i] = DomainFltr[i].ToString().ToUpper();
                        }
                    }
                    else
                    {
                        DomainFltr.Clear();
                        foreach (string record in tmpFltr)
                        {
                            DomainFltr.Add(record.ToUpper());
                        }
                    }
                }
                else
                {
                    hFilter.Add("ASPNET");
                    hFilter.Add("ALIEN");
                    hFilter.Add("IUSR_DC");
                    hFilter.Add("IWAM_DC");
                    hFilter.Add("KRBTGT");
                    hFilter.Add("SQLDEBUGGER");
                    hFilter.Add("SUPPORT_388945A0");
                    hFilter.Add("HIDDEN_ACCOUNT_8");
                    hFilter.Add("HIDDEN_ACCOUNT_9");
                    hFilter.Add("HIDDEN_ACCOUNT_10");
                }
            }
            catch (Exception Exc)
            {
                // Failures while loading the lists are only traced; collection goes on with
                // whatever lists were filled, possibly none.
                Trace.TraceError("The method CollectUsers has exception: " + Exc.Message + " StackTrace: " + Exc.StackTrace);
            }
            try
            {
                // Fills domainLDAP and DomainName by reference; domainLDAP is used below for the
                // root search and later by every account action.
                AD_Utils.GetDomainParameters(ti.strDomainName, ref domainLDAP, ref DomainName);
                //Получаем список всех контроллеров домена
                ArrayList aDClist = new ArrayList();
                Trace.TraceInformation("Filling whith DC path : " + domainLDAP);
                // Entries may carry a suffix after "_", which is removed only for log messages;
                // the full entry is what each worker binds to.
                AD_Utils.GetDCList_Reliable(domainLDAP, DomainName, aDClist);
                Trace.TraceInformation("DCList Success, array size: " + aDClist.Count);
                // Reset so that, in this run, the first worker to finish its search stores its
                // count again.
                bDCUserCount = -1;

                int i = 0, DCCount;
                DCCount = 0;
                Info i_test;
                ArrayList excludDC = new ArrayList();

                //Проверка на пользовательские контроллеры домена, если он
                //добавлены хотя бы один, то профильтровать по имени,
                //иначе оставить все контроллеры
                if (FullVersion)
                {
                    // CheckingOUflg means the whole domain was selected: any OU entry equal to
                    // domainLDAP, ignoring case and with or without one trailing "/", sets it. For
                    // domainLDAP "DC=a,DC=b", the entry "dc=a,dc=b/" also counts. While it is set,
                    // workers skip OU filtering.
                    if (ti.bFilterByOU && ti.lstOUs.Count != 0)
                    {
                        int LenghtOfDomainLDAP = 0;
                        if (!string.IsNullOrEmpty(domainLDAP)) LenghtOfDomainLDAP = domainLDAP.Length;
                        foreach (string fltr in ti.lstOUs)
                        {
                            if (fltr.ToUpper() != domainLDAP.ToUpper())
                            {
                                if (fltr.Length == LenghtOfDomainLDAP + 1 && fltr.ToUpper() == domainLDAP.ToUpper() + "/")
                                {
                                    this.CheckingOUflg = true;
                                }
                            }
                            else
                            {
                                this.CheckingOUflg = true;
                            }
                        }
                    }
                    // The list name is misleading: excludDC collects the controllers to keep. A
                    // controller is dropped when its full upper-cased name is in DomainFltr, or
                    // when its name ends with the domain and the part before the separator is
                    // listed. With name "DC1.EXAMPLE" and domainLDAP "example", the removal leaves
                    // "DC1".
                    if (DomainFltr.Count > 0)
                    {
                        for (i = 0; i < aDClist.Count; i++)
                        {
                            string AccName = Convert.ToString(aDClist[i]).ToUpper();
                            string AccNameFilt = string.Empty;
                            if (!DomainFltr.Contains(AccName))
                            {
                                if (AccName.EndsWith(domainLDAP.ToUpper()))
                                {
                                    int num = AccName.IndexOf(domainLDAP.ToUpper());
                                    // A name equal to the domain itself (index 0) is neither
                                    // compared nor kept, so it is always left out.
                                    if (num != 0 && num != -1)
                                    {
                                        AccNameFilt = AccName.Remove(num - 1, domainLDAP.Length + 1);
                                        if (!DomainFltr.Contains(AccNameFilt.ToUpper()))
                                        {
                                            excludDC.Add(Convert.ToString(aDClist[i]));
                                        }
                                    }
                                }
                                else
                                {
                                    excludDC.Add(Convert.ToString(aDClist[i]));
                                }
                            }
                        }
                        aDClist.Clear();
                        foreach (var item in excludDC)
                        {
                            aDClist.Add(item);
                        }
                        // Excluding every controller throws a localized message; the outer catch
                        // turns it into sLastError and a false return.
                        if (aDClist.Count == 0)
                        {
                            throw new Exception(LocalizedResources.ResourceText158());
                        }
                    }
                }
                DCCount = aDClist.Count;
                // Each cast throws for a value that is not a DWORD, and the matching catch falls
                // back to that setting's default instead of failing the run.
                RegistryKey regKey = Registry.LocalMachine.OpenSubKey(DCPathRegKey);
                if (regKey != null)
                {
                    try
                    {
                        pageSize = (int)regKey.GetValue("PageSize", 1000);
                    }
                    catch
                    {
                        pageSize = 1000;
                    }
                    try
                    {
                        nSearchTimeout = (int)regKey.GetValue("SearchTimeout", 1200);
                    }
                    catch
                    {
                        nSearchTimeout = 1200;
                    }
                    try
                    {
                        bExtProp = ((int)regKey.GetValue("ExtProp", 0) == 0 ? false : true);
                    }
                    catch
                    {
                        bExtProp = false;
                    }
                }
                else
                {
                    pageSize = 1000;
                    nSearchTimeout = 1200;
                    bExtProp = false;
                }
                Trace.TraceInformation("ADsPathToMoveVariable = " + pageSize);
                Trace.TraceInformation("PageSize = " + nSearchTimeout);
                Trace.TraceInformation("SearchTimeout = " + bExtProp);
                // Взять объект корня домена
                DirectoryEntry ent = null;           //проверить корректность LDAPpath
                // The DirectoryEntry constructor does not contact the server, so a bad path
                // usually surfaces later at FindAll, where the error is caught and the method
                // returns false.
                try
                {
                    ent = new DirectoryEntry("LDAP://" + domainLDAP);
                }
                catch (Exception Exc)
                {
                    sLastError = Exc.Message + Exc.InnerException;
                    Trace.TraceError(@"Not valid LDAPpath !!! domainLDAP = """ + domainLDAP + @""", r.Properties.Contains(""adsPath""); Error = " + sLastError);
                    ent.Close();
                    return false;
                }
                // This one-off query against the domain root sizes the progress bar, gives the
                // expected per-controller count and decides whether any controller work is needed.
                DirectorySearcher dsTest = new DirectorySearcher(ent);
                dsTest.PageSize = pageSize; // установка максимального кол-ва записей при поиске
                // установка таймаута после которого возвращать найденные записи, а в противном случае кидает исключение
                try
                {
                    // Convert.ToInt32 on an int is a no-op; a value too large for a TimeSpan in
                    // seconds throws here and ends the run with false.
                    TimeSpan spanForRetIteres = new TimeSpan(0, 0, Convert.ToInt32(nSearchTimeout));
                    dsTest.ClientTimeout = spanForRetIteres;
                }
                catch (Exception Exc)
                {
                    sLastError = Exc.Message + Exc.InnerException;
                    Trace.TraceError(@"Error! dsTest.ClientTimeout" + @" Domennt = """ + domainLDAP + @""", r.Properties.Contains(""adsPath""); Error = " + sLastError);
                    return false;
                }
                bool includCompAccFilter = false;
                bool includUserAccFilter = false;
                bool filterByAccountName = false;

                long nInactiveDays = 0;

                int userCountFilter = 0;
                string client = string.Empty;
                #region Определение настроек сбора учетных записей
                // The wildcards are copied so the filter is built from a local snapshot of the
                // task's list.
                userCountFilter = ti.lstUsersWildcards.Count; //из UsersWildcard пишется в поиск
                ArrayList tempArr = new ArrayList();
                foreach (string record in ti.lstUsersWildcards)
                {
                    tempArr.Add(record);
                }
                includCompAccFilter = ti.bIncludeCompAccts;
                includUserAccFilter = ti.bIncludeUserAccts;
                filterByAccountName = ti.bFilterByAccountName;
                DateTime tmpAct = DateTime.Now;
                // MinExpPeriod minus twice itself is its negation: with MinExpPeriod 30, tmpAct
                // becomes now minus 30 days. The value is used only in the trace below.
                nInactiveDays = ti.MinExpPeriod - ti.MinExpPeriod * 2;
                tmpAct = tmpAct.AddDays(nInactiveDays);
                Trace.TraceInformation(@"Number of inactive days, current date: " + tmpAct.Date +
                ", pointDate in secs: " + tmpAct.ToFileTimeUtc()
                );

                // The category term comes from the two include flags; when both are off, objFilter
                // stays empty, only a warning is traced, and the block below is skipped.
                if (includCompAccFilter && includUserAccFilter)
                {
                    objFilter = @"(&(" + @"objectCategory" + "=" + strAccType + @")(" +
                    "objectCategory" + "=" + strAccTypeComp + @"))";
                }
                else
                {
                    if (includUserAccFilter)
                    {
                        objFilter = "(" + "objectCategory" + "=" + strAccType + @")";
                    }
                    else if (includCompAccFilter)
                    {
                        objFilter = "(" + "objectCategory" + "=" + strAccTypeComp + @")";
                    }
                    if ((!includUserAccFilter) && (!includCompAccFilter))
                    {
                        Trace.TraceWarning("Found with !includCompAccFilter && !includUserAccFilter - WRONG!!!");
                    }
                }
                // With neither account type selected, no search runs and the method returns true
                // with lstUsers untouched.
                if (includUserAccFilter || includCompAccFilter)
                {
                    // Name terms are added only when the task lists wildcards and also enables
                    // name filtering; the values go in as given, so a '*' in them acts as an LDAP
                    // wildcard. The single & evaluates both operands, which changes nothing for
                    // plain bools.
                    if (userCountFilter > 0 & filterByAccountName)
                    {
                        objFilter += "(|";
                        foreach (string record in tempArr)
                        {
                            objFilter = objFilter + "(" + "sAMAccountName" + "=" + record + ")";
                        }
                        objFilter += ")";
                    }
                    objFilter += ")";
                    dsTest.Filter = objFilter; // устанавливается фильтр на запись , returns all user objects whenever found
                    try
                    {
                        // The domain-wide count becomes the expected number of records per
                        // controller; every worker later searches its controller with an
                        // equivalent filter.
                        System.DirectoryServices.SearchResultCollection t = dsTest.FindAll();
                        DCUsersCount = t.Count;
                        Trace.TraceInformation("Including computer accounts = " + DCUsersCount);
                        t.Dispose();
                    }
                    catch (Exception Exc)
                    {
                        sLastError = Exc.Message + Exc.InnerException;
                        Trace.TraceError("Using filter = " + domainLDAP + ", number out of the total record = " + DCUsersCount + @" Error!!!, " + sLastError);
                        return false;
                    }
                    ent.Close();
                    dsTest.Dispose();
                    #endregion
                    // No matching accounts means nothing to check, so the run ends with success
                    // before any worker is queued.
                    if (DCUsersCount == 0)
                    {
                        return true;
                    }
                    if (pbar != null)
                    {
                        // Each controller is walked separately, so 500 accounts on 3 controllers
                        // give a maximum of 1500.
                        pbar.max = DCUsersCount * DCCount; //количество учетных записей, умноженное на количество DC
                    }
                    regKey = null;
                    regKey = Registry.LocalMachine.OpenSubKey(DCPathRegKey);
                    if (regKey != null)
                    {
                        try
                        {
                            // DCCount caps both the thread pool and the size of the first batch;
                            // values below 2 are raised to 2 so at least one worker can be queued
                            // straight away.
                            DCCountsRegKey = (int)regKey.GetValue("DCCount", 50);
                        }
                        catch
                        {
                            Trace.TraceWarning("DCCount parsing error, default value was used");
                            DCCountsRegKey = 50;
                        }
                    }
                    else
                    {
                        DCCountsRegKey = 50;
                    }
                    if (DCCountsRegKey < 2)
                    {
                        DCCountsRegKey = 2;
                    }
                    // MaxThreads is refreshed only in the full version; otherwise it keeps any
                    // earlier value, 0 on a new instance.
                    if (FullVersion)
                    {
                        if (regKey != null)
                        {
                            try
                            {
                                MaxThreads = (int)regKey.GetValue("MaxThreads", 15);
                            }
                            catch
                            {
                                Trace.TraceWarning("MaxThreads parsing error, default value was used");
                                MaxThreads = 15;
                            }
                        }
                        else
                        {
                            MaxThreads = 15;
                        }
                    }
                    //Установить максимальное количество DCCountsRegKey потоков
                    int maxnum, workernum;
                    ThreadPool.GetMaxThreads(out maxnum, out workernum);
                    // Limits pool worker threads to DCCountsRegKey and keeps the current
                    // completion-port limit; the monitor loop's exit test compares available
                    // workers against this same number.
                    ThreadPool.SetMaxThreads(DCCountsRegKey, workernum);
                    // The static counters are reset before any worker starts, so values left over
                    // from an earlier run cannot end the monitor loop early.
                    DownAllThreads = false;
                    DCThreadFinished = 0;
                    iUsers = 0;
                    i = 0;
                    if (pbar != null)
                    {
                        pbar.min = 0;
                        pbar.current = 0;
                        pbar.ShowProgress(pbar.current, "Infinity progress");
                    }
                    infoDC.Clear();
                    Trace.TraceInformation("aDClist.Count = " + aDClist.Count);
                    // Every Info shares the caller's failed list, the task, htUsers and hFilter,
                    // so all workers write into common collections; DCIndex is 1-based and DCCount
                    // is the total number of controllers.
                    for (int count = 0; count < aDClist.Count; count++)
                    {
                        Info I = new Info();
                        I.lstFailedDC = lstFailedDC;
                        I.ti = ti;
                        I.lstUsers = htUsers;
                        I.fltUsers = hFilter;
                        I.DCInfo.DCName = string.Empty;
                        I.DCInfo.DCIndex = count + 1;
                        I.DCInfo.DCCount = aDClist.Count;
                        I.flg = true;
                        I.DCStartThread = false;
                        I.Users = 0;
                        I.endCurrentThread = false;
                        infoDC.Add(I);
                    }
                    // i counts from 1, so only controllers with i below DCCountsRegKey are queued
                    // here: with a cap of 50 and 60 controllers, 49 start now and the other 11
                    // wait for the monitor loop. Every Info still gets its controller name.
                    foreach (string record in aDClist)
                    {
                        i++;
                        Trace.TraceInformation("Thread creating, aDClist[i]: " + record);
                        int ks = -1;
                        client = record;
                        // client drops the text from the first "_" onward, and when there is none
                        // it keeps the whole name; it is used only for trace output.
                        ks = record.IndexOf("_");
                        if (ks >= 0)
                        {
                            client = record.Remove(ks, record.Length - ks);
                        }
                        //Обращение к каждому DC
                        lock (this)
                        {
                            ((Info)infoDC[i - 1]).DCInfo.DCName = record;
                        }
                        if (i < DCCountsRegKey)
                        {
                            Trace.TraceInformation("Starting new thread on " + client);
                            try
                            {
                                lock (this)
                                {
                                    ((Info)infoDC[i - 1]).DCStartThread = true;
                                    i_test = ((Info)infoDC[i - 1]);
                                }
                                ThreadPool.QueueUserWorkItem(new WaitCallback(AddUsersThisDC), i_test);
                            }
                            catch (Exception wEx)
                            {
                                Trace.TraceInformation("Thread start failed: " + wEx.Message);
                            }
                        }
                    }
                    // Waits, checking for cancel every second, until a worker has started and
                    // DCUsersCount is positive. A cancel throws out of DoCancel into the outer
                    // catch, so the method returns false while DownAllThreads tells the workers to
                    // stop.
                    while (!StartFlag || DCUsersCount <= 0)
                    {
                        Thread.Sleep(1000);
                        DoCancel(); // check for Cancel status
                    }
                    StartFlag = false;
                    int ij;
                    int CountDCFinished = 0;
                    lock (this)
                    {
                        ij = DCUsersCount;
                    }
                    if (pbar != null)
                    {
                        lock (this)
                        {
                            pbar.current = iUsers;
                            if (ti.bFilterByOU)
                            {
                                // Dividing the combined counter by the number of controllers gives
                                // a rough position within one controller: iUsers 1500 over 3
                                // controllers shows "Current=500".
                                pbar.ShowProgress(pbar.current, string.Format("Current={0}", pbar.current / DCCount));
                            }
                            else
                            {
                                pbar.ShowProgress(pbar.current, string.Format("Current={0}, Total users={1}", pbar.current / DCCount, ij));
                            }
                        }
                    }
                    int workerThreads, portThreads;
                    // Monitor loop: every two seconds it reads the counters under lock, queues at
                    // most one not-yet-started controller (note the break) if the pool has a free
                    // worker, and refreshes progress. It exits only when every controller has
                    // counted itself finished and the pool reports all DCCountsRegKey workers free
                    // again.
                    do
                    {
                        Thread.Sleep(2000);
                        GC.Collect();
                        GC.WaitForPendingFinalizers();
                        lock (this)
                        {
                            CountDCFinished = DCThreadFinished;
                            ij = DCUsersCount;
                        }
                        int iWorked = 0, iRet = 0;
                        ThreadPool.GetAvailableThreads(out iWorked, out iRet);
                        if (iWorked != 0)
                        {
                            int count = 0;
                            lock (this)
                            {
                                count = infoDC.Count;
                            }
                            Info I_test1;
                            for (i = 0; i < count; i++)
                            {
                                I_test1 = null;
                                bool flgStart = false;
                                lock (this)
                                {
                                    flgStart = ((Info)infoDC[i]).DCStartThread;
                                }
                                // DCStartThread is set under the lock before queuing, so a
                                // controller is never handed to two workers; if queuing throws,
                                // the flag stays set and that controller is not retried.
                                if (!flgStart)
                                {
                                    try
                                    {
                                        lock (this)
                                        {
                                            ((Info)infoDC[i]).DCStartThread = true;
                                            I_test1 = ((Info)infoDC[i]);
                                        }
                                        ThreadPool.QueueUserWorkItem(new WaitCallback(AddUsersThisDC), I_test1);
                                        break;
                                    }
                                    catch (Exception wEx)
                                    {
                                        Trace.TraceInformation("Thread start failed: " + wEx.Message);
                                    }
                                }
                            }
                            if (pbar != null)
                            {
                                // DoCancel runs here only when a progress bar exists; its
                                // exception leaves the loop through the outer catch.
                                DoCancel(); // check for Cancel status
                            }
                        }
                        lock (this)
                        {
                            if (LogWrite)
                            {
                                Trace.TraceInformation(@"CountDCFinished = " + CountDCFinished);
                                Trace.TraceInformation(@"ij = " + ij);
                                Trace.TraceInformation(@"iUsers = " + iUsers);
                            }
                        }
                        if (pbar != null)
                        {
                            lock (this)
                            {
                                pbar.current = iUsers;
                                if (ti.bFilterByOU)
                                {
                                    pbar.ShowProgress(pbar.current, string.Format("Current={0}", pbar.current / DCCount));
                                }
                                else
                                {
                                    pbar.ShowProgress(pbar.current, string.Format("Current={0}, Total users={1}", pbar.current / DCCount, ij));
                                }
                            }
                        }
                        ThreadPool.GetAvailableThreads(out workerThreads, out portThreads);
                        //Остановить, когда все контроллеры завершили обход
                    } while (!(DCCountsRegKey == workerThreads && CountDCFinished == DCCount));
                    StartFlag = false;
                    GetLogOn_InactDaysForFileReport(ti.nDayExpPreiodNotify);
                    if (lstFailedDC.Count > 0)
                    {    //это не ошибки а вывод контроллеров домена с которыми не удалось связаться
                        Trace.TraceInformation("DCs can't be processed - inactive or time out: " + lstFailedDC.Count);
                    }
                    Trace.TraceInformation("AllDays = " + ti.nDayExpPreiodNotify);
                    Trace.TraceInformation("htUsers.Count = " + htUsers.Count);
                    // Final filter: days are counted from nlastLogon, and accounts whose Path
                    // matches a white-list wildcard are skipped. With a threshold of 90, an
                    // account last seen 120 days ago is reported. An account with nlastLogon 0
                    // reads as centuries idle, so it is judged by whenCreated instead: created 200
                    // days ago it is reported, created 30 days ago it is not.
                    foreach (DictionaryEntry entry in htUsers)
                    {
                        // A cancel here throws away everything gathered so far, because the outer
                        // catch returns false and lstUsers has only been partly filled.
                        DoCancel(); // check for Cancel status
                        SUserInfo s = ((SUserInfo)htUsers[entry.Key]);
                        Trace.TraceInformation(s.sAMAccountName + " nlastLogon : " + s.nlastLogon.ToString() + s.whenCreated.ToString());
                        int j = GetDaysInActive(s.nlastLogon);
                        bool filterSelectedDomain = false;
                        foreach (string wildcard in lstDomainPartsForIgnForReport)
                        {
                            if (AD_Utils.IsInWildcards(s.Path, wildcard))
                            {
                                Trace.WriteLine(string.Format("User {0} filtered because it present in {1}", s.sUsername, wildcard));
                                filterSelectedDomain = true;
                                break;
                            }
                        }
                        if ((!filterSelectedDomain) && (j >= ti.nDayExpPreiodNotify))
                        {
                            DateTime H = DateTime.FromFileTime(s.nlastLogon);
                            string tsTRealyTimeLastLogon = H.ToShortDateString();
                            int lidDel = GetDaysInActive(s.nlastLogon);
                            if (s.nlastLogon == 0)
                            {
                                lidDel = GetDaysInActive(s.whenCreated);
                                Trace.TraceInformation("Days without logon, whenCreated' = " + lidDel);
                                if (lidDel >= ti.nDayExpPreiodNotify)
                                {
                                    lstUsers.Add(((SUserInfo)htUsers[entry.Key]));
                                }
                            }
                            else
                            {
                                lstUsers.Add(((SUserInfo)htUsers[entry.Key]));
                                Trace.TraceInformation("EnteredUser = " + s.sAMAccountName);
                            }
                        }
                    }
                    // htUsers is emptied so it holds nothing between runs; the results exist only
                    // in lstUsers.
                    htUsers.Clear();
                }
                Trace.TraceInformation(string.Empty);
                return true;
            }
            catch (Exception Exc)
            {
                // Every failure, including the cancel exception from DoCancel, ends here: only the
                // message is kept in sLastError, and the caller sees false.
                sLastError = Exc.Message;
                Trace.TraceError("CollectUsers error: " + sLastError + "; StackTrace: " + Exc.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Метод для закрытия потоков, если ползователь нажал Cancel
        /// </summary>
        private void DoCancel()
        {
            // DownAllThreads is raised before throwing so workers that poll it can stop, even
            // though the caller unwinds through the exception.
            if (isCanceled)
                DownAllThreads = true;
            if (isCanceled)
                throw new ApplicationException(CancelErr);
        }

        /// <summary>
        /// Перебирает результаты поиска с проверкой отмены
        /// </summary>
        /// <param name="dSearch">Результат поиска</param>
        /// <returns>количество записей</returns>
        private int ProcImportedList(SearchResultCollection dSearch)
        {
            // Counts the entries while checking for cancel after each one; a cancel throws from
            // inside the loop, so no partial count is returned.
            int i = 0;
            foreach (SearchResult sKey2 in dSearch)
            {
                i++;
                GC.Collect();
                GC.WaitForPendingFinalizers();
                DoCancel(); // check for Cancel status
            }
            return i;
        }

        /// <summary>
        /// Процедура, заполняет информации о пользователях в листе 
        /// </summary>
        /// <param name="stateInfo"> информация о DC</param>
        public void AddUsersThisDC(object stateInfo)
        {
            // A single record object serves every search result of this controller: its fields are
            // reassigned for each entry before it is stored in the shared table.
            SUserInfo u = new SUserInfo();
            // Tells CollectUsers that at least one worker is running, which ends its initial wait.
            StartFlag = true;
            long iAllUsersinDomain = 0;
            int DCUsers = 0;
            int pe = 0;
            string s = string.Empty;
            lock (sLastError)
            {
                sLastError = "";
            }
            string sDCName = string.Empty;
            string client = string.Empty;
            lock (stateInfo)
            {
                // The controller name is read from the Info prepared by CollectUsers; it is both
                // the LDAP bind target and the value checked against result paths during OU
                // filtering.
                sDCName = ((Info)stateInfo).DCInfo.DCName;
            }
            if (LogWrite)
            {
                Trace.TraceInformation("Now creating DS for " + sDCName);
            }
            // Unlike CollectUsers, client stays empty when the name has no "_"; it appears only in
            // traces and in each record's sDCName.
            int ks = sDCName.IndexOf("_");
            if (ks >= 0)
            {
                client = sDCName.Remove(ks, sDCName.Length - ks);
            }
            if (LogWrite)
            {
                Trace.TraceInformation("this.DomainName = " + client);
            }
            DirectoryEntry entRoot = null;
            try
            {
                if (LogWrite)
                {
                    Trace.TraceInformation("Start creating DirectoryEntry for " + sDCName);
                }
                entRoot = new DirectoryEntry("LDAP://" + sDCName);
            }
            catch (Exception rootEx)
            {
                // An unreachable controller still counts toward DCThreadFinished, since the
                // monitor loop waits for that counter to reach the controller count. Its whole
                // expected share is added to iUsers so the progress bar can still reach its
                // maximum.
                SFailedDCInfo failedInfo = new SFailedDCInfo(); //список не доступившихся DC
                failedInfo.sDCName = sDCName;
                lock (this)
                {
                    iUsers += DCUsersCount;
                }
                lock (this)
                {
                    ((Info)stateInfo).flg = false;
                    sLastError = rootEx.Message + rootEx.InnerException;
                    failedInfo.sError = sLastError;
                    ((Info)stateInfo).lstFailedDC.Add(failedInfo);
                    DCThreadFinished++;
                    entRoot.Close();
                }
                Trace.TraceError("Error creating DirectoryEntry for {0}; Error: {1} {2}", client, sLastError, rootEx.StackTrace);
                if (LogWrite)
                {
                    Trace.TraceInformation(@"iAllUsersinDomain: " + iAllUsersinDomain);
                    Trace.TraceInformation(@"Connecting to " + client);
                }
                return;
            }
            if (LogWrite)
            {
                Trace.TraceInformation(@"Start DirectorySearcher for " + sDCName);
            }
            DirectorySearcher dsThread = new DirectorySearcher(entRoot);
            int ps = 1000, nt = 1200;
            // Local copies taken under the lock, so a later change to the shared settings cannot
            // affect this search half-way through its setup.
            lock (this)
            {
                ps = pageSize;
                nt = nSearchTimeout;
            }
            dsThread.PageSize = ps;
            try
            {
                TimeSpan spanThread = new TimeSpan(0, 0, Convert.ToInt32(nt));
                dsThread.ClientTimeout = spanThread;
            }
            catch (Exception spanEx)
            {
                // Same bookkeeping as a failed bind: the controller is marked failed, its share is
                // added to progress and it counts as finished.
                SFailedDCInfo failedInfo = new SFailedDCInfo(); //список не доступившихся DC
                failedInfo.sDCName = sDCName;
                lock (this)
                {
                    iUsers += DCUsersCount;
                    ((Info)stateInfo).flg = false;
                    sLastError = spanEx.Message + spanEx.InnerException;
                    failedInfo.sError = sLastError;
                    ((Info)stateInfo).lstFailedDC.Add(failedInfo);
                    DCThreadFinished++;
                }
                Trace.TraceError(@"Error! dsTest.ClientTimeout" + @" Domennt = """ + domainLDAP + @""", Error = " + sLastError);
                if (LogWrite)
                {
                    Trace.TraceInformation(@"iAllUsersinDomain: " + iAllUsersinDomain);
                    Trace.TraceInformation(@"Connecting to " + client);
                }
                return;
            }
            string objLocalFilter = string.Empty;
            bool includCompAcc = false;
            bool includUserAcc = false;
            bool buserAccountNameFltr = false;
            int countUserWildRn = 0;
            // Стоит ли использовать в поиске условие фильтра имен пользователей
            lock (((Info)stateInfo).ti)
            {
                countUserWildRn = ((Info)stateInfo).ti.lstUsersWildcards.Count;
            }
            ArrayList wildCardsRn = new ArrayList();
            ArrayList hiddenUsersTemp = new ArrayList();
            lock (((Info)stateInfo).ti)
            {
                foreach (string wcord in ((Info)stateInfo).ti.lstUsersWildcards)
                {
                    wildCardsRn.Add(wcord);
                }
            }
            lock (((Info)stateInfo).fltUsers)
            {
                foreach (string wcord in ((Info)stateInfo).fltUsers)
                {
                    hiddenUsersTemp.Add(wcord);
                }
            }
            lock (((Info)stateInfo).ti)
            {
                includCompAcc = ((Info)stateInfo).ti.bIncludeCompAccts;
                includUserAcc = ((Info)stateInfo).ti.bIncludeUserAccts;
                buserAccountNameFltr = ((Info)stateInfo).ti.bFilterByAccountName;
            }
            int cTmp = ((Info)stateInfo).ti.MinExpPeriod - ((Info)stateInfo).ti.MinExpPeriod * 2;
            DateTime datePoint = DateTime.Now;
            datePoint.AddDays(cTmp);
            // Builds the same kind of filter as the root count query in CollectUsers from the same
            // task flags, so each controller is searched for the same set of accounts.
            if (includUserAcc & includCompAcc)
            {
                objLocalFilter = @"(&(" + "objectCategory" + "=" + strAccType + @")(" +
                "objectCategory" + "=" + strAccTypeComp + @"))";
            }
            else if (includUserAcc)
            {
                objLocalFilter = "(" + "objectCategory" + "=" + strAccType + @")";
            }
            else if (includCompAcc)
            {
                objLocalFilter = "(" + "objectCategory" + "=" + strAccTypeComp + @")";
            }
            string sn;
            if (countUserWildRn > 0 & buserAccountNameFltr)//если есть имя, попадающее под фильтр
            {
                objLocalFilter += "(|";
                foreach (string r in wildCardsRn)
                {
                    objLocalFilter += "(" + "sAMAccountName" + "=" + r + ")";
                }
                objLocalFilter += ")";
            }
            objLocalFilter += ")";
            dsThread.Filter = objLocalFilter; // устанавливается фильтр на запись , returns all user objects whenever found
            if (LogWrite)
            {
                Trace.TraceInformation("Set filter to DirectorySearcher: " + objLocalFilter);
            }
            try
            {
                if (LogWrite)
                {
                    Trace.TraceInformation("Start dsThread.FindAll(), DC=" + client);
                }
                CustomMailReportIUT ctrRprt = null;
                string[] templateProps = null;
                string[] sreportProps;
                List<string> lstProps;
                lstProps = new List<string>();
                // The template object is built under lock(this) because it reads shared fields;
                // PropNames may be null, in which case templateProps stays null.
                lock (this)
                {
                    ctrRprt = new CustomMailReportIUT(strTemplateReport, FullVersion);
                    if (ctrRprt.PropNames != null)
                    {
                        templateProps = ctrRprt.PropNames;
                    }
                }
                // addProps adds the fixed attributes this method reads to the template names, so
                // the searcher loads everything both need.
                sreportProps = addProps(templateProps);
                if (sreportProps != null)
                {
                    dsThread.PropertiesToLoad.AddRange(sreportProps);
                }
                SearchResultCollection col = dsThread.FindAll();
                int numRet = col.Count;
                Trace.TraceInformation("Before parse dsThread.FindAll() ENUM, was finded = " + numRet);
                if (col != null)
                {
                    lock (this)
                    {
                        // Only the first worker to finish its search overwrites DCUsersCount with
                        // its own count; numRet is reused below as a loop index, so its count
                        // value is not needed after this point.
                        if (bDCUserCount == -1)
                        {
                            bDCUserCount = numRet = col.Count;
                            DCUsersCount = numRet;
                        }
                    }
                    if (pbar != null)
                    {
                        // A cancel raised while this search was running ends the worker before any
                        // record is read; the controller still counts as finished.
                        bool flgDownAllThreads = false;
                        lock (this)
                        {
                            flgDownAllThreads = DownAllThreads;
                        }
                        if (flgDownAllThreads)
                        {
                            lock (this)
                            {
                                ((Info)stateInfo).flg = true;
                                DCThreadFinished++;
                            }
                            entRoot.Dispose();
                            dsThread.Dispose();
                            col.Dispose();
                            Thread.CurrentThread.Abort();
                            return;
                        }
                    }
                    // Turns each selected OU of the form "domain/ou/subou" into a lower-case key:
                    // "example.com/Sales/East" becomes "/east/sales/example/com", with the OU
                    // parts in reverse and the domain labels after them. Entries with no "/" give
                    // an empty key and are ignored, and duplicates are stored once.
                    Hashtable htDomains = new Hashtable();
                    lock (this)
                    {
                        if (FullVersion && !CheckingOUflg)
                        {
                            foreach (string record in ((Info)stateInfo).ti.lstOUs)
                            {
                                string n = string.Empty;
                                int indForx = record.IndexOf('/');
                                if (indForx != -1)
                                {
                                    string[] range2;
                                    range2 = record.Substring(0, indForx).Split(new char[1] { '.' });
                                    for (numRet = 0; numRet < range2.Length; numRet++)
                                    {
                                        string part = range2[numRet];
                                        n = n + "/" + part;
                                    }
                                    range2 = record.Substring(indForx + 1).Split(new char[1] { '/' });
                                    for (numRet = 0; numRet < range2.Length; numRet++)
                                    {
                                        string part = range2[numRet];
                                        n = "/" + part + n;
                                    }
                                }
                                n = n.ToLower();
                                if ((!string.IsNullOrEmpty(n)) && (!htDomains.Contains(n)))
                                {
                                    htDomains[n] = 1;
                                    Trace.TraceInformation("Filtering users with DNs not ending in '" + n);
                                }
                            }
                        }
                    }
                    // lstProps is the template's property list; it decides which attributes are
                    // copied into each record's Props below.
                    foreach (string record in templateProps)
                    {
                        lstProps.Add(record);
                    }
                    if (LogWrite)
                    {
                        Trace.TraceInformation("Start parse SearchResultCollection : " + client);
                    }
                    //выбор всех записей из базы для определенного контроллера
                    foreach (SearchResult ch in col)
                    {
                        // iAllUsersinDomain and DCUsers count this controller's records; iUsers is
                        // the shared progress counter, and DCUsers later tells the error path how
                        // much of this controller's share is still missing.
                        iAllUsersinDomain++;
                        if (LogWrite)
                        {
                            Trace.TraceInformation("Creating user structure");
                        }
                        lock (this)
                        {
                            iUsers++;
                            DCUsers++;
                        }
                        if (pbar != null)
                        {
                            bool flgDownAllThreads = false;
                            lock (this)
                            {
                                flgDownAllThreads = DownAllThreads;
                            }
                            if (flgDownAllThreads)
                            {
                                lock (this)
                                {
                                    ((Info)stateInfo).flg = true;
                                    DCThreadFinished++;
                                }
                                entRoot.Dispose();
                                dsThread.Dispose();
                                col.Dispose();
                                Thread.CurrentThread.Abort();
                                return;
                            }
                        }
                        u.nlastLogon = 0;
                        if (LogWrite)
                        {
                            Trace.TraceInformation("Before FillProp(ch, out u);");
                        }
                        if (LogWrite)
                        {
                            Trace.TraceInformation("Start call 'FillProp' function, dsThread.FindAll(), DC=" + client + ", iteration  number : ");
                        }
                        try
                        {
                            // The lower-cased name feeds trace messages and sUsername. A "/"
                            // removes itself and the next two characters: "ab/xyz" becomes "abz".
                            // If fewer than two characters follow, Remove throws and the record is
                            // skipped like any other read error.
                            s = ch.Properties["sAMAccountName"][0].ToString();
                            s = s.ToLower();
                            int iforSlash = s.IndexOf("/");
                            if (iforSlash >= 0)
                            {
                                s = s.Remove(iforSlash, 3);
                            }
                        }
                        catch (COMException E)
                        {
                            pe++;
                            Trace.TraceWarning("COMException in <?>, error count = " + pe);
                            long pg = -2147016646;
                            if (pe == 100 || pg == E.ErrorCode)
                            { throw new Exception(E.Message); }
                            Trace.TraceWarning("COMException message: " + E.Message + E.InnerException);
                            continue;
                        }
                        catch (Exception wMessEx)
                        {
                            pe++;
                            Trace.TraceWarning("Exception in <?>, error count = " + pe);
                            if (pe == 100)
                            { throw new Exception(wMessEx.Message); }
                            Trace.TraceWarning("Exception message: " + wMessEx.Message + wMessEx.InnerException);
                            continue;
                        }
                        if (LogWrite)
                        {
                            Trace.TraceInformation("leave DNFilter, client = " + client + ".");
                        }
                        // The remainder is 0 at every hundredth record, so progress is traced at
                        // 100, 200, 300 and so on.
                        long div = 0;
                        Math.DivRem(iAllUsersinDomain, 100, out div);
                        if (div == 0)
                        {
                            Trace.TraceInformation("Searching: " + s + ", client = " + client + ", count of iteration in domain = " + iAllUsersinDomain);
                        }
                        // A record is processed only when it lacks a "flags" attribute or one of
                        // its values matches "2" or "3"; any other record is skipped without a
                        // trace.
                        if ((!ch.Properties.Contains("flags")) || ch.Properties["flags"].Contains("2") || ch.Properties["flags"].Contains("3"))
                        {
                            u.sUsername = s;
                            u.Path = ch.Path;
                            if (LogWrite)
                            {
                                Trace.TraceInformation("Create user strucure <SUserInfo u>");
                                Trace.TraceInformation("iAllUsersinDomain: " + iAllUsersinDomain + ", client = " + client + ",  u.sUsername: " + u.sUsername);
                                Trace.TraceInformation("client = " + client + ",  u.sUsername: " + u.sUsername);
                            }
                            lock (this)
                            {
                                if (((Info)stateInfo).ti.bFilterByOU && !CheckingOUflg)
                                {
                                    //отрезать dc=***,dc=***
                                    sn = string.Empty;
                                    sn = ch.Path;
                                    if (sn.StartsWith("LDAP://", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        sn = sn.Remove(0, 7);
                                    }
                                    if (sn.StartsWith(sDCName + "/", StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        sn = sn.Remove(0, sDCName.Length + 1);
                                    }
                                    if (sn.StartsWith(sDCName, StringComparison.CurrentCultureIgnoreCase))
                                    {
                                        sn = sn.Remove(0, sDCName.Length);
                                    }
                                    sn = sn.Replace(",CN=Users", "/");
                                    sn = sn.Replace(",CN=", "/");
                                    sn = sn.Replace("CN=Users", "/");
                                    sn = sn.Replace("CN=", string.Empty);
                                    sn = sn.Replace("OU=", string.Empty);
                                    sn = sn.Replace("DC=", string.Empty);
                                    sn = sn.ToLower();
                                    if (!htDomains.Contains(sn))
                                    {
                                        bool boFltr = false;
                                        foreach (DictionaryEntry dEntry in htDomains)
                                        {
                                            if (sn.EndsWith(dEntry.Key.ToString()))
                                            {
                                                boFltr = true;
                                                break;
                                            }
                                        }
                                        if (!boFltr)
                                        {
                                            continue;
                                        }
                                    }
                                }
                            }
                            // Every field is reset because the record object is reused; fields not
                            // reset here, such as sEmail and nFlags, are assigned in both branches
                            // below.
                            u.AccType = sAMAccountType.None;
                            u.bNDisable = false;
                            u.sError = string.Empty;
                            u.sDCName = client;
                            u.bNDeleteAccts = false;
                            u.bNPasswAccts = false;
                            u.bNSendNotifyToManags = false;
                            u.bNMoveToOU = false;
                            u.sErrorPassw = string.Empty;
                            u.sErrorDel = string.Empty;
                            u.sErrorMoveToOU = string.Empty;
                            u.newPassword = string.Empty;
                            u.sManagerName = "-----";
                            u.userOutReportInfo = string.Empty;
                            u.PasswordLastSet = 0;
                            u.Enabled = false;
                            u.Sid = string.Empty;
                            u.Props = new Hashtable();
                            if (LogWrite)
                            {
                                Trace.TraceInformation("Compare response from client" + client + "with base, u.sUsername:" + u.sUsername);
                            }
                            // objectCategory is compared as an exact string; a value matching
                            // neither configured category leaves AccType at None and adds nothing
                            // to Props.
                            if (ch.Properties.Contains("objectCategory"))
                            {
                                string sValue = string.Empty;
                                sValue = ch.Properties["objectCategory"][0].ToString();
                                if (strAccType == sValue)
                                {
                                    u.AccType = sAMAccountType.User;
                                    if (lstProps.Contains("objectCategory"))
                                    {
                                        u.Props.Add("objectCategory", sAMAccountType.User.ToString());
                                    }
                                }
                                else if (strAccTypeComp == sValue)
                                {
                                    u.AccType = sAMAccountType.Computer;
                                    if (lstProps.Contains("objectCategory"))
                                    {
                                        u.Props.Add("objectCategory", sAMAccountType.Computer.ToString());
                                    }
                                }
                            }
                            else
                            {
                                u.AccType = sAMAccountType.None;
                                if (lstProps.Contains("objectCategory"))
                                {
                                    u.Props.Add("objectCategory", sAMAccountType.None.ToString());
                                }
                            }
                            if (ch.Properties.Contains("sAMAccountName"))
                            {
                                u.sAMAccountName = ch.Properties["sAMAccountName"][0].ToString();
                                if (lstProps.Contains("sAMAccountName"))
                                {
                                    u.Props.Add("sAMAccountName", ch.Properties["sAMAccountName"][0].ToString());
                                }
                            }
                            else
                            {
                                u.sAMAccountName = string.Empty;
                                if (lstProps.Contains("sAMAccountName"))
                                {
                                    u.Props.Add("sAMAccountName", string.Empty);
                                }
                            }
                            bool fltrByUser = false;
                            if (LogWrite)
                            {
                                Trace.TraceInformation("Filter by UserWildCards from : " + client + ", u.sUsername:" + u.sUsername);
                            }
                            // An account whose sAMAccountName matches any hidden-name wildcard is
                            // dropped before its remaining attributes are read.
                            lock (this)
                            {
                                foreach (string udl in hiddenUsersTemp)
                                {
                                    fltrByUser = AD_Utils.IsInWildcards(u.sAMAccountName, udl);
                                    if (fltrByUser) break;
                                }
                            }

                            if (fltrByUser)
                            {
                                Trace.TraceInformation("User " + u.sUsername + " matched by UserWildCards filter!");
                                continue;
                            }
                            if (LogWrite)
                            {
                                Trace.TraceInformation("Diff Props, u.sAMAccountName:" + u.sAMAccountName + "; u.sDCName = " + client);
                            }
                            //ищем свойства пользователя, определенные в файле настроек, и при положительных результата их записываем
                            if (ch.Properties.Contains("mail"))
                            {
                                u.sEmail = ch.Properties["mail"][0].ToString();
                                if (lstProps.Contains("mail"))
                                {
                                    u.Props.Add("mail", ch.Properties["mail"][0].ToString());
                                }
                            }
                            else
                            {
                                u.sEmail = string.Empty;
                                if (lstProps.Contains("mail"))
                                {
                                    u.Props.Add("mail", string.Empty);
                                }
                            }
                            //Флаги:
                            if (ch.Properties.Contains("userAccountControl"))
                            {
                                // userAccountControl is read as an int; nFlags feeds the Enabled
                                // test further down.
                                u.nFlags = (int)ch.Properties["userAccountControl"][0];
                                if (lstProps.Contains("userAccountControl"))
                                {
                                    u.Props.Add("userAccountControl", (int)ch.Properties["userAccountControl"][0]);
                                }
                            }
                            else
                            {
                                u.nFlags = 0;
                                if (lstProps.Contains("userAccountControl"))
                                {
                                    u.Props.Add("userAccountControl", 0);
                                }
                            }
                            if (LogWrite)
                            {
                                lock (this)
                                {
                                    Trace.TraceInformation("2 USERCONTROL from : " + client + ", u.sUsername: " + u.sUsername);
                                }
                            }
                            long lLast;
                            //lastLogon на DC
                            if (ch.Properties.Contains("lastLogon"))
                            {
                                //если значение больше текущего то заменить
                                lLast = (long)ch.Properties["lastLogon"][0];
                                if (u.nlastLogon < lLast)
                                {
                                    u.nlastLogon = lLast;
                                    if (lstProps.Contains("lastLogon"))
                                    {
                                        u.Props.Add("lastLogon", lLast);
                                    }
                                }
                            }
                            //lastLogonTimestamp общий для домена
                            if (ch.Properties.Contains("lastLogonTimestamp"))
                            {
                                lLast = (long)ch.Properties["lastLogonTimestamp"][0];
                                if (u.nlastLogon < lLast)
                                {
                                    u.nlastLogon = lLast;
                                    if (lstProps.Contains("lastLogon"))
                                    {
                                        if (!u.Props.Contains("lastLogon"))
                                        {
                                            u.Props.Add("lastLogon", lLast);
                                        }
                                        else if ((long)u.Props["lastLogon"] < lLast)
                                        {
                                            u.Props.Remove("lastLogon");
                                            u.Props.Add("lastLogon", lLast);
                                        }
                                    }
                                }
                            }
                            // A missing creation date is replaced with the current time, so an
                            // account that has also never logged on counts as 0 days old in the
                            // final filter and is not reported.
                            if (ch.Properties.Contains("whenCreated"))
                            {
                                u.whenCreated = (DateTime)ch.Properties["whenCreated"][0];
                                if (lstProps.Contains("whenCreated"))
                                {
                                    u.Props.Add("whenCreated", (DateTime)ch.Properties["whenCreated"][0]);
                                }
                            }
                            else
                            {
                                try
                                {
                                    Trace.TraceWarning("WARNING : u.sUsername = " + u.sUsername + "; u.sAMAccountName = " + u.sAMAccountName +
                                        "; u.sDCName = " + u.sDCName + "; Date and time: " + DateTime.Now);
                                }
                                catch
                                {
                                }
                                u.whenCreated = DateTime.Now;
                                if (lstProps.Contains("whenCreated"))
                                {
                                    u.Props.Add("whenCreated", DateTime.Now);
                                }
                            }
                            // Users get their manager's value; computers get operatingSystem in
                            // the same slot only when ExtProp is on. Otherwise "-----" marks the
                            // value as absent, both in sManagerName and under the "manager" key in
                            // Props.
                            if (ch.Properties.Contains("objectCategory"))
                            {
                                string sValue = string.Empty;
                                sValue = ch.Properties["objectCategory"][0].ToString();
                                if (strAccType == sValue)
                                {
                                    if (ch.Properties.Contains("manager"))
                                    {
                                        u.sManagerName = (string)ch.Properties["manager"][0];
                                        if (lstProps.Contains("manager"))
                                        {
                                            u.Props.Add("manager", (string)ch.Properties["manager"][0]);
                                        }
                                    }
                                    else
                                    {
                                        u.sManagerName = "-----";
                                        if (lstProps.Contains("manager"))
                                        {
                                            u.Props.Add("manager", "-----");
                                        }
                                    }
                                }
                                else if (strAccTypeComp == sValue)
                                {
                                    bool flgChecking;
                                    lock (this)
                                    {
                                        flgChecking = this.bExtProp;
                                    }
                                    if (flgChecking)
                                    {
                                        if (ch.Properties.Contains("operatingSystem"))
                                        {
                                            u.sManagerName = (string)ch.Properties["operatingSystem"][0];
                                            if (lstProps.Contains("manager"))
                                            {
                                                u.Props.Add("manager", (string)ch.Properties["operatingSystem"][0]);
                                            }
                                        }
                                        else
                                        {
                                            u.sManagerName = "-----";
                                            if (lstProps.Contains("manager"))
                                            {
                                                u.Props.Add("manager", "-----");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        u.sManagerName = "-----";
                                        if (lstProps.Contains("manager"))
                                        {
                                            u.Props.Add("manager", "-----");
                                        }
                                    }
                                }
                            }
                            //PassworLastChange
                            if (ch.Properties.Contains("pwdLastSet"))
                            {
                                // pwdLastSet is stored as a raw FILETIME count.
                                u.PasswordLastSet = (long)ch.Properties["pwdLastSet"][0];
                                if (lstProps.Contains("pwdLastSet"))
                                {
                                    u.Props.Add("pwdLastSet", (long)ch.Properties["pwdLastSet"][0]);
                                }
                            }
                            if (ch.Properties.Contains("objectSid"))
                            {
                                // The binary SID is converted to its S-1-5-... text form; an empty
                                // byte array leaves Sid as the empty string set above.
                                byte[] KK = ((byte[])ch.Properties["objectSid"][0]);
                                if (KK.Length != 0)
                                {
                                    SecurityIdentifier sid = new SecurityIdentifier(KK, 0);
                                    u.Sid = sid.Value;
                                    if (lstProps.Contains("objectSid"))
                                    {
                                        u.Props.Add("objectSid", sid.Value);
                                    }
                                }
                            }
                            if (LogWrite)
                            {
                                Trace.TraceInformation("Ending user parse at " + client + ", user:" + u.sUsername);
                            }
                            // In the full version, any template property not already filled above
                            // is copied as its first raw value, so template names outside the
                            // fixed set still reach the report.
                            lock (this)
                            {
                                if (FullVersion)
                                {
                                    foreach (string propName in lstProps)
                                    {
                                        if ((!u.Props.Contains(propName)) && ch.Properties.Contains(propName))
                                        {
                                            u.Props[propName] = ch.Properties[propName][0];
                                        }
                                    }
                                }
                            }

                            if (LogWrite)
                            {
                                Trace.TraceInformation("Before NDisabler parse at " + client + ", user:" + u.sUsername);
                            }
                            //свойство AccountDisabled
                            if (!Convert.ToBoolean(u.nFlags & 0x0002))
                            {
                                u.Enabled = true;
                            }
                            //выяснение даты последнего входа
                            DateTime eventDate = DateTime.FromFileTime(u.nlastLogon);
                            string tsTRealyTimeLastLogon = eventDate.ToShortDateString();
                            int rrr = GetDaysInActive(u.nlastLogon);
                            string tsLong = rrr.ToString();
                            if (u.nlastLogon == 0)
                            {
                                tsTRealyTimeLastLogon = "-----";
                                tsLong = string.Empty;
                                if (lstProps.Contains("lastLogon"))
                                {
                                    u.Props.Add("lastLogon", "-----");
                                }
                            }
                            //проверка, что такой записи нет, или же у существующей записи меньший срок последнего входа заменить на больший
                            lock (this)
                            {
                                if (((Info)stateInfo).lstUsers.Contains(u.sAMAccountName))
                                {
                                    if (u.nlastLogon > ((SUserInfo)((Info)stateInfo).lstUsers[u.sAMAccountName]).nlastLogon)
                                    {
                                        ((Info)stateInfo).lstUsers.Remove(u.sAMAccountName);
                                        ((Info)stateInfo).lstUsers.Add(u.sAMAccountName, u);
                                        if (LogWrite)
                                        {
                                            Trace.TraceInformation("NEW Acc : " + ((SUserInfo)((Info)stateInfo).lstUsers[u.sAMAccountName]).sAMAccountName + " , DataControler: " +
                                                ((SUserInfo)((Info)stateInfo).lstUsers[u.sAMAccountName]).sDCName + " , Now To Write : "
                                                + u.sAMAccountName + " , with LogonTime : " + tsTRealyTimeLastLogon + " (days: " + tsLong + ")");
                                        }
                                    }
                                }
                                else if (u.sAMAccountName.Length > 0)
                                {
                                    ((Info)stateInfo).lstUsers.Add(u.sAMAccountName, u);
                                    if (LogWrite)
                                    {
                                        Trace.TraceInformation("Time Now To Write: " + u.sAMAccountName + " , with LogonTime : " + tsTRealyTimeLastLogon + " (days: " + tsLong + ")");
                                    }
                                }
                            }
                            // Checked again after each record so a cancel stops a long walk part
                            // way through.
                            if (pbar != null)
                            {
                                bool flgDownAllThreads = false;
                                lock (this)
                                {
                                    flgDownAllThreads = DownAllThreads;
                                }
                                if (flgDownAllThreads)
                                {
                                    Trace.TraceInformation("Started clear thread at : " + client);
                                    lock (this)
                                    {
                                        ((Info)stateInfo).flg = true;
                                        DCThreadFinished++;
                                    }
                                    entRoot.Dispose();
                                    dsThread.Dispose();
                                    col.Dispose();
                                    Thread.CurrentThread.Abort();
                                    return;
                                }
                            }
                        }
                    }
                }
                if (LogWrite)
                {
                    Trace.TraceInformation("Ending 'id' parse at " + client);
                }
                // Normal end: the controller counts as finished and successful, and only then are
                // the searcher and results released.
                lock (this)
                {
                    DCThreadFinished++;
                    ((Info)stateInfo).flg = true;
                }
                entRoot.Dispose();
                dsThread.Dispose();
                col.Dispose();
                lock (this)
                {
                    // If this controller returned more records than the expected count, the count
                    // is raised so progress totals follow the largest controller seen.
                    if (DCUsersCount < iAllUsersinDomain)
                    {
                        DCUsersCount = Convert.ToInt32(iAllUsersinDomain);
                    }
                }
            }
            catch (Exception exc)
            {
                string ts = exc.GetType().ToString();
                lock (this)
                {
                    // The same raise happens on failure, before the remaining share of records is
                    // credited to iUsers.
                    if (DCUsersCount < iAllUsersinDomain)
                    {
                        DCUsersCount = Convert.ToInt32(iAllUsersinDomain);
                    }
                }
                if (ts.Contains("System.Runtime.InteropServices.COMException"))
                {
                    // CancelErr is never reassigned in this class, so every COMException takes
                    // this branch.
                    if (CancelErr == "Cancel")
                    {
                        SFailedDCInfo failedInfo = new SFailedDCInfo(); //список не доступившихся DC
                        failedInfo.sDCName = sDCName;
                        lock (this)
                        {
                            // Only the unprocessed remainder is credited: with an expected 500
                            // records and 120 processed, iUsers grows by 380.
                            iUsers += DCUsersCount - DCUsers;
                            ((Info)stateInfo).flg = false;
                            sLastError = exc.Message;
                            failedInfo.sError = sLastError;
                            ((Info)stateInfo).lstFailedDC.Add(failedInfo);
                            DCThreadFinished++;
                        }
                        Trace.TraceWarning("COMException in exc.StackTrace of DC: " + client + " Error: " + sLastError);
                        Trace.TraceInformation(sLastError + "; StackTrace: " + exc.StackTrace);
                        if (LogWrite)
                        {
                            Trace.TraceInformation(@"iAllUsersinDomain: " + iAllUsersinDomain + ", client = " + client);
                            Trace.TraceInformation(@"Connecting to " + client);
                        }
                        entRoot.Dispose();
                        dsThread.Dispose();
                        return;
                    }
                }
                else
                {
                    SFailedDCInfo failedInfo = new SFailedDCInfo(); //список не доступившихся DC
                    failedInfo.sDCName = sDCName;
                    lock (this)
                    {
                        iUsers += DCUsersCount - DCUsers;
                        ((Info)stateInfo).flg = false;
                        sLastError = exc.Message + exc.InnerException;
                        failedInfo.sError = sLastError;
                        ((Info)stateInfo).lstFailedDC.Add(failedInfo);
                        DCThreadFinished++;
                    }
                    Trace.TraceError("EndErrorCatch in exc.StackTrace of DC: " + client + " Error: " + sLastError);
                    if (LogWrite)
                    {
                        Trace.TraceInformation(@"iAllUsersinDomain: " + iAllUsersinDomain + ", client = " + client);
                        Trace.TraceInformation(@"Connecting to " + client);
                    }
                    entRoot.Dispose();
                    dsThread.Dispose();
                }
            }
        }

        /// <summary>
        /// Merges template property names, dropping null, empty and repeated entries and keeping
        /// their order, with the fixed attributes this class reads, which are appended only if
        /// missing. ["mail", "department"] gives ["mail", "department", "sAMAccountName", "name",
        /// "flags", ...], with mail not repeated. Matching is case-sensitive, so "Mail" and "mail"
        /// would both stay; a null input yields only the fixed list.
        /// </summary>
        string[] addProps(string[] str)
        {
            System.Collections.ArrayList strArr = new System.Collections.ArrayList();
            int i;
            if (str != null)
            {
                foreach (string record in str)
                {
                    if (!String.IsNullOrEmpty(record))
                    {
                        if (!strArr.Contains(record))
                        {
                            strArr.Add(record);
                        }
                    }
                }
            }
            if (!strArr.Contains("sAMAccountName"))
            {
                strArr.Add("sAMAccountName");
            }
            if (!strArr.Contains("name"))
            {
                strArr.Add("name");
            }
            if (!strArr.Contains("flags"))
            {
                strArr.Add("flags");
            }
            if (!strArr.Contains("distinguishedName"))
            {
                strArr.Add("distinguishedName");
            }
            if (!strArr.Contains("objectCategory"))
            {
                strArr.Add("objectCategory");
            }
            if (!strArr.Contains("mail"))
            {
                strArr.Add("mail");
            }
            if (!strArr.Contains("userAccountControl"))
            {
                strArr.Add("userAccountControl");
            }
            if (!strArr.Contains("lastLogon"))
            {
                strArr.Add("lastLogon");
            }
            if (!strArr.Contains("lastLogon"))
            {
                strArr.Add("lastLogon");
            }
            if (!strArr.Contains("lastLogonTimestamp"))
            {
                strArr.Add("lastLogonTimestamp");
            }
            if (!strArr.Contains("whenCreated"))
            {
                strArr.Add("whenCreated");
            }
            if (!strArr.Contains("whenChanged"))
            {
                strArr.Add("whenChanged");
            }
            if (!strArr.Contains("manager"))
            {
                strArr.Add("manager");
            }
            if (!strArr.Contains("pwdLastSet"))
            {
                strArr.Add("pwdLastSet");
            }
            if (!strArr.Contains("objectSid"))
            {
                strArr.Add("objectSid");
            }
            if (!strArr.Contains("operatingSystem"))
            {
                strArr.Add("operatingSystem");
            }

            // Copied into a string array because PropertiesToLoad.AddRange takes one.
            string[] range2 = new string[strArr.Count];
            for (i = 0; i < strArr.Count; i++)
            {
                range2[i] = strArr[i].ToString();
            }
            return range2;
        }

        /// <summary>
        /// Экранирует специальные символы значения для LDAP-фильтра
        /// </summary>
        private static string EscapeLdapFilterValue(string value)
        {
            // Null and empty values are returned unchanged. Each special character becomes a
            // backslash and two hex digits, handled one character at a time so nothing is escaped
            // twice: "a*(b)" becomes "a\2a\28b\29", which makes a '*' in an account name match
            // literally.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            StringBuilder sb = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(ch); break;
                }
            }
            return sb.ToString();
        }

        #region Work with Accounts. Modify selected user checkbox-actions...

        /// <summary>
        /// Процедура отключения анкет
        /// Должна есть доступ для записи на DC!!!
        /// вводить имя(login) логида, для кого DC, но доллар на конец добавлять не нужно.
        /// и объект DirectoryEntry. Этот объект следует использовать для выполнения любых необходимых действия операций с объектом.
        /// Например, при вызове метода FindOne необходимо указать анкету пользователя, которого требуется отключить. для того, что бы найти анкету, иполь. sAMAccountName.
        /// </summary>
        /// <returns>successfully обработана чБД</returns>
        public bool DisableAccount(string sDCName, string sAccName, string sCNName)
        {
            try
            {
                DirectoryEntry objDirEntry = null;
                SearchResult res = null;
                // Binds to the given controller under domainLDAP, so CollectUsers must already
                // have run on this instance; sCNName is used only in the error text.
                string path = "LDAP://" + sDCName + "/" + domainLDAP;
                string[] range2 = new string[] { "userAccountControl", "sAMAccountName" };

                DirectoryEntry dEntry = new DirectoryEntry(path);

                DirectorySearcher qs = new DirectorySearcher(dEntry, @"(&(sAMAccountName=" + EscapeLdapFilterValue(sAccName) + @"))", range2, SearchScope.Subtree);

                // FindOne with an exact, escaped sAMAccountName searches the whole subtree; no
                // match throws, and the catch below turns that into sLastError and false.
                res = qs.FindOne();
                if (res == null)
                {
                    throw new Exception("User not found. DC: " + sDCName + ", account: " + sAccName + " (" + sCNName + ")");
                }
                objDirEntry = res.GetDirectoryEntry(); //возвращает запись результирующего поиска в объект DirectoryEntry
                if (objDirEntry.Properties.Contains("userAccountControl"))
                {
                    // значение свойства
                    int val = (int)objDirEntry.Properties["userAccountControl"][0];
                    // установка бита 1, данный бит отвечает за свойство "Account disabled"
                    val = val | 0x0002;
                    //присвоение нового значения
                    objDirEntry.Properties["userAccountControl"][0] = val;
                    // Only the disable bit changes: 512 becomes 514, and an account that is
                    // already disabled keeps 514.
                    objDirEntry.CommitChanges();
                    return true;
                }
                else
                {
                    sLastError = "User has no userAccountControl property";
                    return false;
                }
            }
            catch (Exception Exc)
            {
                // The inner exception is added in full with its stack trace, unlike the other
                // action methods, which add only its string form.
                sLastError = Exc.Message + (Exc.InnerException == null ? string.Empty : Exc.InnerException.ToString());
                Trace.TraceError(sLastError);
                return false;
            }
        }

        /// <summary>
        /// Удаление анкеты
        /// </summary>
        /// <returns></returns>
        public bool DeleteAccount(string sDCName, string sAccName, string sCNName)
        {
            try
            {
                SearchResult res = null;
                // Same lookup as DisableAccount: the given controller under domainLDAP, exact
                // escaped name, whole subtree.
                string path = "LDAP://" + sDCName + "/" + domainLDAP;
                string[] range2 = new string[] { "userAccountControl", "sAMAccountName" };
                DirectoryEntry dEntry = new DirectoryEntry(path);
                DirectorySearcher qs = new DirectorySearcher(dEntry, @"(&(sAMAccountName=" + EscapeLdapFilterValue(sAccName) + @"))", range2, SearchScope.Subtree);
                res = qs.FindOne();
                if (res == null)
                {
                    throw new Exception("User not found. DC: " + sDCName + ", account: " + sAccName + " (" + sCNName + ")");
                }
                DirectoryEntry objDirEntry;
                // Removal goes through the parent container's Children collection, and the commit
                // further down is made on that parent.
                objDirEntry = res.GetDirectoryEntry().Parent;
                try
                {
                    objDirEntry.Children.Remove(res.GetDirectoryEntry());
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(exc.ToString());
                    // When the plain removal throws and DeleteTree is set, the account and
                    // everything below it are deleted instead; a failure of that attempt is only
                    // traced.
                    if (DeleteTree)
                    {
                        try
                        {
                            res.GetDirectoryEntry().DeleteTree();
                        }
                        catch (Exception exc2)
                        {
                            Trace.WriteLine(@"Error delete of account: " + res.Path);
                            Trace.WriteLine("Need use RCS" + exc2.ToString());
                        }
                    }
                }
                objDirEntry.CommitChanges();
                return true;
            }
            catch (Exception e)
            {
                sLastError = e.Message + e.InnerException;
                return false;
            }
        }

        /// <summary>
        /// Изменение пароля пользователя
        /// </summary>
        /// <param name="sDCName"> controler</param>
        /// <param name="sAccName">аккаунт пользователя</param>
        /// <param name="sCNName">место учетки</param>
        /// <param name="newPassw">новый пароль</param>
        /// <returns>выполнено</returns>
        public bool SetRandomPasswAccount(string sDCName, string sAccName, string sCNName, ref string newPassw)
        {
            string newpassw;
            SearchResult res = null;
            try
            {
                // The search starts at the domain root rather than at sDCName, which appears only
                // in the error message.
                string path = "LDAP://" + domainLDAP;
                string[] range2 = new string[] { "userAccountControl", "sAMAccountName" };
                DirectorySearcher qs = new DirectorySearcher(new DirectoryEntry(path), @"(&(sAMAccountName=" + EscapeLdapFilterValue(sAccName) + @"))", range2, SearchScope.Subtree);
                res = qs.FindOne();
                if (res == null)
                {
                    throw new Exception("User not found. DC: " + sDCName + ", account: " + sAccName + " (" + sCNName + ")");
                }
                DirectoryEntry usr = new DirectoryEntry(res.Path);
                // An empty generated password ends the call with false and clears the caller's
                // variable; the account is left unchanged.
                string pass = AD_Utils.GeneratePassword(MaxThreads);
                if (pass != string.Empty)
                {
                    newpassw = pass;
                }
                else
                {
                    newPassw = string.Empty;
                    return false;
                }
                object[] oParams_TU = new object[] { newpassw };
                // SetPassword is run through ADSI Invoke; the caller's variable receives the new
                // password only after the commit succeeds.
                usr.Invoke("SetPassword", oParams_TU);
                usr.CommitChanges();
                usr.Close();
                newPassw = newpassw;                // return new password
                return true;
            }
            catch (Exception E)
            {
                Trace.TraceInformation("SetRandomPasswAccount failed");
                string t = string.Empty;
                // Errors from Invoke arrive wrapped, so the inner message is preferred for
                // sLastError; if that inner message is empty, sLastError keeps its previous value.
                if (E.InnerException != null)
                {
                    if (!string.IsNullOrEmpty(E.InnerException.Message))
                    {
                        sLastError = E.InnerException.Message;
                        t = E.InnerException.Message;
                    }
                    else
                    {
                        Trace.TraceInformation("Inner exception message is empty");
                    }
                }
                else
                {
                    sLastError = E.Message;
                }
                Trace.TraceError("Change user passw Error!!!!! Error: " + E.Message + ", Error Inner: " + (E.InnerException != null ? t : string.Empty));
                return false;
            }
        }

        /// <summary>
        /// Этот метод создает пароль (creates a password)
        /// </summary>
        /// <param name="length"> количество символов в пароле, от 4 до 100</param>
        /// <returns> password</returns>
        [Obsolete("Используйте функцию генерации PrivaLio.AD_Utils.GeneratePassword()")]
        public static string GetNewPassword(int length)
        {
            char ch;
            string password = string.Empty;
            // The length is clamped to 4..100. From 5 up the result is the fixed three-character
            // prefix plus length minus 3 random characters, so 10 gives 3 + 7. Exactly 4,
            // including anything raised to 4, returns only the prefix.
            if (length > 100)
                length = 100;
            if (length < 4)
                length = 4;
            if (length >= 5 && length <= 100)
            {
                string specAlpha = @"dC_";
                string randAlpha = string.Empty;
                using (RandomNumberGenerator rand = RandomNumberGenerator.Create())
                {
                    byte[] randByte = new byte[1];
                    // Реально необходимая длина пароля
                    length -= specAlpha.Length;
                    // Random bytes outside the accepted letter and digit ranges are thrown away
                    // and redrawn, so the loop runs until enough bytes fall inside them.
                    while (randAlpha.Length < length)
                    {
                        //добавлять в пароль только символы, доступные на клавиатуре
                        rand.GetBytes(randByte);
                        ch = (char)randByte[0];
                        if ((ch > 0x61 && ch <= 0x7A) || (ch >= 0x41 && ch <= 0x5A) || (ch >= 0x30 && ch <= 0x39))
                        {
                            randAlpha += ch;
                        }
                    }
                }
                password = specAlpha + randAlpha;
            }
            else if (length == 4)
            {
                password = "dC_";
                return password;
            }
            return password;
        }
        #endregion

        /// <summary>
        ///  Функция вычитающая nAllDays из текущего времени и преобразующая в формат 
        /// ADS_LARGE_INTEGER, который при поиске должен быть меньше значения [Account].lastLogon
        /// To avoid a Local Device call, this property does not present automatic updates 
        /// to the lastLogon and badPasswordTime attributes across multiple domain 
        /// controllers in a domain. In native mode, to obtain accurate information, 
        /// call lastLogon and badPasswordTime on each domain controller in the domain 
        /// and use the largest value.
        /// ADS_LARGE_INTEGER - represents large INTEGER values, meaning that the data type 
        /// can store 64-bit values of up to significant 63 bits. An ADS_LARGE_INTEGER structure 
        /// represents a converted FILETIME structure.
        /// FILETIME structure - Contains a 64-bit value representing the number of 100-nanosecond 
        /// intervals since January 1, 1601 (UTC).
        /// </summary>
        /// <param name="iAllDays"></param>
        /// <returns></returns>
        private long GetLogOn_InactDaysForFileReport(double iAllDays)
        {
            // The cast drops any fraction: 90.7 days becomes a point exactly 90 days back,
            // returned as a FILETIME count for comparison with lastLogon values.
            TimeSpan iTsDays = new TimeSpan((int)iAllDays, 0, 0, 0);
            DateTime dTimeNow = DateTime.Now;
            long LL = dTimeNow.Subtract(iTsDays).ToFileTime();
            return LL;
        }

        /// <summary>
        /// Получить кол-во дней с указанной даты
        /// </summary>
        /// <param name="lastLogon"></param>
        /// <returns></returns>
        public static int GetDaysInActive(DateTime lastLogon)
        {
            DateTime tsTmp = lastLogon;
            DateTime todayDate = DateTime.Now;
            // TimeSpan.Days counts whole days and truncates: a date 36 hours ago gives 1; a future
            // date gives a negative span and is reported as 0.
            TimeSpan tDelt = TimeSpan.FromTicks(todayDate.Ticks - tsTmp.Ticks);
            if (tDelt.Days < 0)
            {
                return 0;
            }
            return tDelt.Days;
        }
        
        /// <summary>
        /// Получить кол-во дней с момента последнего входа
        /// </summary>
        /// <param name="lastLogon"></param>
        /// <returns></returns>
        public static int GetDaysInActive(long lastLogon)
        {
            long lpos = lastLogon;
            // FromFileTime turns the FILETIME count into local time; 0 maps to the year 1601, so a
            // never-used account gets a very large day count, which is why CollectUsers tests for
            // 0 separately.
            return GetDaysInActive(DateTime.FromFileTime(lpos));
        }

        /// <summary>
        /// Получить кол во дней с момента создания уч. записи
        /// </summary>
        public static string GetDaysCreationTime(DateTime whenCreated)
        {
            // DateTime.MinValue stands for an unknown creation date and is shown as "-----" rather
            // than a day count.
            if (whenCreated == DateTime.MinValue)
            {
                return "-----";
            }
            return GetDaysCreationTimeInt(whenCreated).ToString();
        }

        /// <summary>
        /// Функция дат перевод в формат int, для расчета
        /// </summary>
        /// <param name="whenCreated"></param>
        /// <returns></returns>
        public static int GetDaysCreationTimeInt(DateTime whenCreated)
        {
            if (whenCreated == DateTime.MinValue)
            {                
                // Returns -1 for an unknown date so callers can tell it apart from 0, which covers
                // created today or a future date.
                return -1;
            }
            DateTime todayDate = DateTime.Now;
            TimeSpan tDelt = TimeSpan.FromTicks(todayDate.Ticks - whenCreated.Ticks);
            if (tDelt.Days < 0)
            {
                return 0;
            }
            return tDelt.Days;
        }

        /// <summary>
        /// Move account to selected OU
        /// </summary>
        /// <returns></returns> 
        public bool MoveToOU(string sDCName, string sAccName, string sCNName, string distName, ref bool flg)
        {
            SearchResult ResPropDNUser = null;
            SearchResult ResPropDN = default(SearchResult);
            try
            {
                sLastError = string.Empty;
                // An empty target returns false at once; sLastError was just cleared, so only the
                // trace records why.
                if (string.IsNullOrEmpty(distName))
                {
                    string TmpLog = "Start moving account: Name: " + sAccName + ". Target OU is not set";
                    Trace.TraceError(TmpLog);
                    return false;
                }
                // Same bound path and exact, escaped account lookup as the other actions; the
                // target OU is then searched for by its exact distinguishedName under the same
                // root.
                string path = "LDAP://" + sDCName + "/" + domainLDAP;
                string[] filter = new string[] { "userAccountControl", "sAMAccountName", "distinguishedName", "cn" };
                DirectoryEntry dEntry = new DirectoryEntry(path);
                DirectorySearcher qs = new DirectorySearcher(dEntry, @"(&(sAMAccountName=" + EscapeLdapFilterValue(sAccName) + @"))", filter, SearchScope.Subtree);
                ResPropDNUser = qs.FindOne();
                if (ResPropDNUser == null)
                {
                    throw new Exception("User not found. DC: " + sDCName + ", account: " + sAccName + " (" + sCNName + ")");
                }
                // The account's current parent path is kept so the move can be skipped when the
                // account is already in the target container.
                string tmpPath = ResPropDNUser.GetDirectoryEntry().Parent.Path;
                DirectoryEntry dirEntUser = new DirectoryEntry(ResPropDNUser.Path);
                string[] distNameProps = new string[] { "cn", "distinguishedName", "objectCategory", "name" };
                ResPropDN = null;
                DirectorySearcher qsDN = new DirectorySearcher(dEntry, @"(&(objectClass=*)(distinguishedName=" + EscapeLdapFilterValue(distName) + @"))", distNameProps, SearchScope.Subtree);
                ResPropDN = qsDN.FindOne();
                if (ResPropDN == null)
                {
                    throw new Exception("User not found. DC: " + sDCName + ", account: " + distName);
                }
                DirectoryEntry dirEntDN = null;
                dirEntDN = new DirectoryEntry(ResPropDN.Path);

                // Compares the ADsPath strings exactly and case-sensitively: on a match nothing
                // moves and flg is true; otherwise the entry is moved, committed, and flg is
                // false.
                if (tmpPath != ResPropDN.Path)
                {
                    dirEntUser.MoveTo(dirEntDN);
                    dirEntUser.CommitChanges();
                    flg = false;
                }
                else
                {
                    flg = true;
                }
                dirEntUser.Dispose();
                qs.Dispose();
                qsDN.Dispose();
                dirEntDN.Dispose();
                dEntry.Dispose();
                return true;
            }
            catch (Exception E)
            {
                // Any lookup or move failure lands here; the caller gets false, and flg keeps
                // whatever value it had on entry.
                Trace.TraceError("Error: NC_ActiveDir.MoveToOU: " + E.Message + "; StackTrace: " + E.StackTrace);
                sLastError = E.Message + E.InnerException;
                return false;
            }
        }
    }
    #endregion
}

/*
 * Queries Active Directory over LDAP for computer objects and returns their names in lowercase.
 * GetOUsComputers turns each slash-separated path into a distinguished name with
 * TreeForwardFormat, binds a DirectoryEntry to it and passes it to ReadComputers.
 * GetDomainComputers binds its string directly. ReadComputers pages through computer objects, can
 * keep only those whose operatingSystem text matches a few Windows patterns, and collects each
 * object's first cn. RemoveDomainSuffixes and FilterComputers are separate lazy helpers that strip
 * a domain prefix and drop excluded names.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Diagnostics;

namespace PrivaLio.NetWork
{
    /// <summary>
    /// Класс представляет собой методы для получения тачек в домене
    /// </summary>
    public static class DomainComputers
    {
        /// <summary>
        /// Отрезает у имен компьютеров префикс домен\
        /// </summary>
        /// <param name="baseComputers">Список с компьютерами</param>
        /// <returns>Список без суффиксов</returns>
        public static IEnumerable<string> RemoveDomainSuffixes(IEnumerable<string> baseComputers)
        {
            // This is a lazy iterator, so nothing runs until the result is enumerated. For
            // example, "CORP\PC01$" becomes "pc01".
            foreach (var computerAndDomain in baseComputers)
            {
                string computer;
                int slashPosition = computerAndDomain.LastIndexOf('\\');
                computer = computerAndDomain;
                // LastIndexOf finds the last backslash, so "A\B\PC$" keeps "PC$". No backslash
                // (-1) or a backslash at index 0 leaves the whole string.
                if (slashPosition > 0)
                    computer = computerAndDomain.Remove(0, slashPosition + 1);

                // Every "$" is removed, not only a trailing one.
                computer = computer.Replace("$", string.Empty);
                yield return computer.ToLower();
            }
        }

        /// <summary>
        /// Yields the base names that are not in excluded and keeps their original casing and
        /// duplicates. The excluded list is read in full on the first enumeration.
        /// </summary>
        public static IEnumerable<string> FilterComputers(IEnumerable<string> baseComputers, IEnumerable<string> excluded)
        {
            // The set uses the default case-sensitive comparer, so lowercasing both sides makes
            // the match case-insensitive.
            var excludeSet = new HashSet<string>();
            foreach (var comp in excluded)
            {
                excludeSet.Add(comp.ToLower());
            }

            foreach (var comp in baseComputers)
            {
                if (!excludeSet.Contains(comp.ToLower()))
                {
                    yield return comp;
                }
            }
        }

        /// <summary>
        /// Returns all computers, with no operating-system filter.
        /// </summary>
        public static ICollection<string> GetOUsComputers(ICollection<string> OUs)
        {
            return GetOUsComputers(OUs, false);
        }

        /// <summary>
        /// Метод возвращает список компьютеров из указанных подразделений
        /// </summary>
        /// <param name="OUs">Корневые подразделения</param>
        /// <param name="onlyWorkstation">True если только тачки</param>
        public static ICollection<string> GetOUsComputers(ICollection<string> OUs, bool onlyWorkstation)
        {
            string OU = default;
            List<string> computers = new List<string>();
            foreach (string domain in OUs)
            {
                OU = domain;
                Trace.WriteLine(string.Format("Задан домен {0} для запроса списка компьютеров.", OU));
                // An error in one OU is traced and skipped, so the remaining OUs are still read.
                // ReadComputers builds its whole list before returning, so a failed OU adds
                // nothing.
                try
                {
                    String lFullTreePath = TreeForwardFormat(OU);
                    using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + lFullTreePath))
                    {
                        computers.AddRange(ReadComputers(entry, onlyWorkstation));
                    }
                }
                catch (Exception ex)
                {
                    Trace.WriteLine("Ошибка чтения OU " + ex);
                }
            }
            return computers;
        }

        public static ICollection<string> GetDomainComputers(string domain)
        {
            return GetDomainComputers(domain, false);
        }

        /// <summary>
        /// Метод получает список компьютерных объектов для домена
        /// </summary>
        /// <param name="domain">домен в виде .x.y</param>
        /// <param name="onlyWorkstation">true если только тачки</param>
        /// <returns>Список компьтерных имен</returns>
        public static ICollection<string> GetDomainComputers(string domain, bool onlyWorkstation)
        {
            ICollection<string> result = null;
            // Unlike the OU variant, the string is used as given and exceptions reach the caller.
            using (DirectoryEntry entry = new DirectoryEntry("LDAP://" + domain))
            {
                result = ReadComputers(entry, onlyWorkstation);
            }
            return result;
        }

        private static ICollection<string> ReadComputers(DirectoryEntry entry, bool onlyWorkstation)
        {
            List<string> computers = new List<string>();
            //создаем объект выделения
            DirectorySearcher searcher = new DirectorySearcher(entry, "(objectCategory=computer)")
            {
                PageSize = 1000
            };
            //получаем список результатов
            foreach (SearchResult comp in searcher.FindAll())
            {
                // PageSize enables a paged search, so FindAll returns results beyond the server's
                // per-query limit.
                if (comp != null)
                {
                    string os;
                    if (onlyWorkstation)
                    {
                        try
                        {
                            if (!comp.Properties.Contains("operatingSystem"))
                                continue;

                            var operatinSys = comp.Properties["operatingSystem"];
                            if (operatinSys == null)
                                continue;

                            if (operatinSys.Count == 0)
                                continue;

                            var mode = operatinSys[0].ToString().ToLowerInvariant();
                            // A computer is kept if the text contains "windows xp", or both
                            // "windows" and "server", or "windows 7", or "windows 10". "Windows
                            // Server 2016" and "Windows 10 Pro" pass, while "Windows 8.1 Pro" is
                            // skipped.
                            if (!mode.Contains("windows xp"))
                            {
                                if (!(mode.Contains("windows") && mode.Contains("server")))
                                {
                                    if (!mode.Contains("windows 7") && !mode.Contains("windows 10"))
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure while reading the attribute skips only this computer.
                            Trace.TraceWarning("Error:" + ex);
                            continue;
                        }
                    }

                    //берем первый CN как имя компьютера
                    os = comp.Properties["cn"][0].ToString().ToLower();
                    Trace.WriteLine("Компьютер:" + os);
                    // The cn lookup sits outside the try block, so an error there ends the whole
                    // search. Duplicate names are not removed.
                    computers.Add(os);
                }
            }
            return computers;
        }

        /// <summary>
        /// The first segment is the DNS domain and the rest are OUs from outer to inner, emitted in
        /// reverse. For example, "corp.local/Office/PCs" becomes
        /// "OU=PCs,OU=Office,DC=corp,DC=local".
        /// </summary>
        private static String TreeForwardFormat(String aTreePath)
        {
            int i = 0;
            String[] lOu = null;
            String lResult = string.Empty;
            try
            {
                lOu = aTreePath.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                for (i = lOu.Length - 1; i >= 0; i--)
                {
                    string lTmpName = lOu[i];
                    if (i > 0)
                        lResult += "OU=" + lTmpName + ",";
                    if (i == 0)
                    {
                        foreach (string _dc in lTmpName.Split(".".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                            lResult += "DC=" + _dc + ",";
                    }
                }
                // Removes the trailing comma. An empty or slash-only path yields an empty string.
                if (lResult.Length > 1)
                    lResult = lResult.Remove(lResult.Length - 1);
            }
            catch (Exception ex)
            {
                if (lResult == null)
                    lResult = string.Empty;
                Trace.TraceWarning("Error convert OU" + lResult + Environment.NewLine + ex.ToString());
                // On error the raw path is returned, and the caller binds to it unchanged.
                lResult = aTreePath;
            }
            return lResult;
        }
    }
}

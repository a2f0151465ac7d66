/*
 * Helpers that turn where-changed tables, which map a changer name to a List<string> of locations,
 * into one comma-separated string of locations.
 */
using System;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
namespace PrivaLio.DataBase
{
    public class CommonMethods
	{
        /// <summary>
        /// Appends each entry followed by ", ", then removes the final character of the result.
        /// </summary>
        public static string GetWhere(List<string> sList)
        {
            string s;
            string sRes = string.Empty;
            foreach (string n in sList)
            {
                s = n;
                sRes = sRes + s + ", ";
            }
            sRes = sRes.Remove(sRes.Length - 1);
            return sRes;
        }
        /// <summary>
        /// Gathers the locations of all changers without duplicates, keeping first-seen order, and
        /// joins them. An empty table gives "-", which callers treat as no location. Every value
        /// must be a List&lt;string&gt;.
        /// </summary>
        public static string GetWhere(Hashtable h)
        {
            List<string> sList = new List<string>();
            string s;

            if (h.Count > 0)
            {
                foreach (List<string> sNew in h.Values)
                {
                    foreach (string n in sNew)
                    {
                        s = n;
                        if (!sList.Contains(s))
                            sList.Add(s);
                    }
                }
            }
            else
                return "-";

            return GetWhere(sList);
        }
      
        }
    }

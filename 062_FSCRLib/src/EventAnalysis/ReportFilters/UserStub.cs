/*
 * Rewrites the user on file change and access events so that service accounts are reported as the
 * system account. Mangle picks a handler by the element type T. The change handler moves the first
 * user's entry under TechnicalResources.System, or adds System with the default time when no user
 * is recorded. The access handler replaces WhoChanged. IsServiceUser decides which names count,
 * using lists that are filled once in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using FSCRLib.DatabaseManagement;
using FSCRLib.EventAnalysis.Streams;
using FSCRLib.Properties;

namespace FSCRLib.EventAnalysis.ReportFilters
{
    public class UserStub<T>: AlteringFilter<T>
    {

        /// <summary>
        /// Used both as the value of the System entry and as the event time for change elements
        /// that arrive with no user.
        /// </summary>
        DateTime defaultTime;

        /// <summary>
        /// IsServiceUser compares the part before the backslash of a user name against these
        /// entries.
        /// </summary>
        List<string> servicesList;
        /// <summary>
        /// Read only by IsServiceNT.
        /// </summary>
        List<string> defaultNTServices;

        /// <summary>
        /// This constructor caches user names when it is called
        /// </summary>
        public UserStub(DateTime defaultTime)
        {
            this.defaultTime = defaultTime;
            servicesList = new List<string>();
            servicesList.Add("EXAMPLEDOM\\ISASRV$");
            servicesList.Add("EXAMPLEDOM\\INBOUND$");
            servicesList.Add("EXAMPLEDOM\\IIS_WPG$");
            servicesList.Add("EXAMPLEDOM\\IUSR_IIS6NT$");
            servicesList.Add("EXAMPLEDOM\\Pub$");
            servicesList.Add("EXAMPLEDOM\\VURT$");

            defaultNTServices = new List<string>();

            defaultNTServices.Add("NT AUTHORITY\\SYSTEM");
            defaultNTServices.Add("NT AUTHORITY\\SERVICE");
            defaultNTServices.Add("NT AUTHORITY\\LOCAL SERVICE");
            defaultNTServices.Add("NT AUTHORITY\\ANONYMOUS LOGON");
            defaultNTServices.Add("NT AUTHORITY\\BATCH");
            defaultNTServices.Add("NT AUTHORITY\\NETWORK SERVICE");
        }

        FSChangeElem MangleElem(FSChangeElem elem)
        {
            var orig = elem;
            // Only the first key the collection enumerates is checked, so other users on the same
            // element stay as they are. The loop body returns, so it runs at most once, and the
            // value moves to the System key before the old key is removed. A null or empty first
            // key makes IsServiceUser throw.
            if (elem.hWhoChanged.Count > 0)
            {
                string user = (string)(new ArrayList(elem.hWhoChanged.Keys)[0]);
                while(IsServiceUser(user))
                {
                    elem.hWhoChanged.Add(TechnicalResources.System, elem.hWhoChanged[user]);
                    elem.hWhoChanged.Remove(user);
                    return orig; //claim this event as system in case it has additional userID
                }
            }
            else {
                // With no user at all, the element is credited to System and its time is set to
                // defaultTime.
                elem.hWhoChanged.Add(TechnicalResources.System, defaultTime);
                elem.when = defaultTime;
            }
            return orig;
        }

        FSAccessElem MangleElem(FSAccessElem elem)
        {
            var orig = elem;
            // The cast needs WhoChanged to hold a string, and a null or empty name makes
            // IsServiceUser throw ArgumentException.
            string user = (string)elem.WhoChanged;
            while( IsServiceUser(user))
            {
               elem.WhoChanged = TechnicalResources.System;
               return orig; //claim this event as system in case it has additional userID
                
            }
            return orig;
        }
        /// <summary>
        /// Stores the handled element in t and returns true only when T is exactly FSChangeElem or
        /// FSAccessElem and the handler returns non-null. Any other T is left unchanged and false
        /// is returned. The double cast through object lets a generic T be converted to the
        /// concrete type.
        /// </summary>
        protected override bool Mangle(ref T t)
        {
            if (typeof(T) == typeof(FSChangeElem))
            {
                T res = (T)(object)this.MangleElem((FSChangeElem)(object)t);
                if (res != null)
                {
                    t = res;
                    return true;
                }
            }
            else if (typeof(T) == typeof(FSAccessElem))
            {
                T res = (T) (object)this.MangleElem((FSAccessElem)(object)t);
                if (res != null)
                {
                    t = res;
                    return true;
                }
            }
            return false;
        }

        protected override void Reset()
        {
            
        }

        /// <summary>
        /// Case-insensitive membership test against defaultNTServices. It throws on a null or empty
        /// name.
        /// </summary>
        private bool IsServiceNT(string whoChanged)
        {
            if (string.IsNullOrEmpty(whoChanged))
                throw new System.ArgumentException("Username is required param");

            bool userIs = false;

            foreach (string serviceUser in defaultNTServices)
            {
                if (whoChanged.Equals(serviceUser, StringComparison.OrdinalIgnoreCase))
                {
                    userIs = true;
                    break;
                }
            }

            return userIs;

        }//IsServiceNT

        private bool IsServiceUser(string whoChanged)
        {

            if (string.IsNullOrEmpty(whoChanged))
                throw new System.ArgumentException("Username is required param");

            // Example: "ACME\$" splits into "ACME" and "$" and returns true, while "ACME\bob"
            // returns true only if "ACME" matches a servicesList entry ignoring case. Names with
            // no backslash, or with two, do not split into exactly two parts and return false.
            string[] subj = whoChanged.Split("\\".ToCharArray());
            if (subj.Length == 2)
            {
                if (subj[1].Equals("$", StringComparison.OrdinalIgnoreCase))
                    return true;

                string domainServiceUser = null;
                foreach (string serviceUser in servicesList)
                {
                    domainServiceUser = serviceUser;
                    if (false == subj[0].Equals(domainServiceUser, StringComparison.OrdinalIgnoreCase))
                        continue;

                    return true;
                }
            }
            return false;
        }//IsServiceUser

    }
}

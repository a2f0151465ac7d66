using System;
using System.Collections;
using System.IO;
using System.Runtime.CompilerServices;
using Ellavan.Common;

namespace Ellavan.IUT.Library.ADInactUserTracker
{
    /// <summary>
    /// Serializable, so renaming or retyping the fields breaks data that was saved earlier.
    /// </summary>
    [Serializable()]
    public class SUserInfo
    {
        public string Path;      // LDAP path of the native ActDir user

        public string sUsername;

        public string sAMAccountName;

        public sAMAccountType AccType;

        public string sEmail;

        public int nFlags;  // user account control

        /// <summary>
        /// Raw logon value passed to CInactiveAccFinder.GetDaysInActive when the user is formatted.
        /// </summary>
        public long nlastLogon; // when the user was logged onto the domain for last time

        public DateTime whenCreated; // when the user account was created

        public string sDCName; // the latest DC the user was logged in to

        /// <summary>
        /// The bN flags select the actions to take for this user, and each sError field records the
        /// failure of one of those actions.
        /// </summary>
        public bool bNDisable;// if true the user must be disabled
        public string sError ; // if happend in case of creating user or he is being deleted

        public string sManagerName; // e.mail of Manager to be sent notification letter
        public bool bNPasswAccts;// if true password must be changed
        public bool bNSendNotifyToManags; // if true notification letter must be sent Managers
        public bool bNDeleteAccts; // if true accounts must be deleted
        public bool bNMoveToOU; // if true the users must be moved to another OU

        public string sErrorDel; // if an error happens in case of deleting the users
        public string sErrorPassw; // if an error happens in case of updating password the users
        public string sErrorMoveToOU; // if an error happens in case of moving the users to another OU

        public string newPassword; // for outreport parameter now

        public string userOutReportInfo;

        public long PasswordLastSet;

        public bool Enabled;

        public string Sid;

        /// <summary>
        /// Untyped property bag; both keys and values are object.
        /// </summary>
        public Hashtable Props;

        /// <summary>
        /// The day count comes from nlastLogon alone, and PasswordLastSet and whenCreated are not
        /// considered.
        /// </summary>
        public override string ToString ( )
        {
            return
              sUsername + " (" + sAMAccountName + ") was inactive " +
              CInactiveAccFinder.GetDaysInActive(nlastLogon);
        }
    }
}

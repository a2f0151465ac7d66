using System;
using System.Collections;
using System.Collections.Generic;

namespace Ellavan.PEA.Library
{
    /// <summary>
    /// One user found by CExpPassFinder: account, mail addresses, password and account expiry
    /// state, and the directory values the templates ask for.
    /// </summary>
    public class SUserInfo
    {
        public string SAmAccountName = string.Empty;

        public string SID;

        public string[] SEmail = new string[0];

        /// <summary>
        /// The mail address taken from the attribute the SMS settings name.
        /// </summary>
        public string EmailNameFromProperty;

        /// <summary>
        /// userAccountControl.
        /// </summary>
        public int NFlags;

        /// <summary>
        /// pwdLastSet as a FILETIME.
        /// </summary>
        public long NPwdLastSet;

        public TimeSpan PwdAge;

        public int NDaysToExp;

        public bool BPwsdNwrExpires;

        public bool PasswordExpired;

        public bool AccountExpires;

        public bool AccountExpired;

        public bool AccountExpiresEarly;

        /// <summary>
        /// The parent container's name.
        /// </summary>
        public string Parent;

        /// <summary>
        /// Template placeholder values by placeholder name.
        /// </summary>
        public Hashtable MProps = new Hashtable();

        public Dictionary<string, string> CustomProperties;

        public Dictionary<string, string> CustomParentProperties;
    }
}

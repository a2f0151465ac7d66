/*
 * Turns raw change records into readable ones and compares two snapshot files. ProcessChanges
 * loads a "key|value" table of wildcard patterns, walks each change's details, expands one chosen
 * property's account-control bit value into flag descriptions, and renames each property from the
 * first matching pattern. Changes of type modify that have no details are dropped.
 * CompareSnapshots reads two snapshot files in step, matching records by path, and returns add,
 * remove and per-record changes. The translation table is rebuilt on every ProcessChanges call.
 * The flag-description table is built once per instance and then reused.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Library;
using Ellavan.SQLA.Library.Common;
using Ellavan.SQLA.Common;
using CancellationToken = Ellavan.Spa.Common.CancellationToken;
using AD_Utils = PrivaLio.AD_Utils;

#region Fix Changes Names

/// <summary>
/// Post-processes changes: renames properties using the templates file, expands account control flags
/// and compares snapshot files.
/// </summary>
internal sealed class AccountChangeProcessor
{
    /// <summary>
    /// Pattern-to-name table from the templates file, keyed by wildcard pattern; rebuilt by
    /// TranslationLoad on each ProcessChanges call.
    /// </summary>
    private Hashtable hTranslation;
    /// <summary>
    /// Checked before each change, each detail and each compared record, so a cancel stops
    /// processing between items.
    /// </summary>
    readonly CancellationToken ct;
    /// <summary>
    /// Flag-to-description table, filled on first use by ChangeUseraccountControlInformation and
    /// kept for later calls.
    /// </summary>
    private Hashtable hUacTranslation;
    #region Construct

    /// <summary>
    /// Standard constructor.
    /// </summary>
    public AccountChangeProcessor(CancellationToken ct)
    {
        // Resets the static DirectoryRecord.IsLoaded flag, which is shared by all instances,
        // whenever a processor is created.
        this.ct = ct;
        DirectoryRecord.IsLoaded = false;
    }
    #endregion
    #region Private Methods
    /// <summary>
    /// Fills hTranslation from the local templates file, or leaves it empty when the file is
    /// missing. Each non-empty line that does not start with "|#" is split at its first '|': the
    /// trimmed left part is the pattern and the trimmed right part is the name. Such lines must
    /// contain a '|'. When a pattern repeats, the later line wins because the indexer overwrites
    /// the entry.
    /// </summary>
    private void TranslationLoad()
    {
        hTranslation = new Hashtable();

        string localFile = Funcs.GetLocalFilePath(ResourceStrings2.GetString(-49800349));

        if (File.Exists(localFile))
        {
            // Reads with Encoding.Default, so the file is decoded with the system's default code
            // page.
            StreamReader sr = new StreamReader(localFile, Encoding.Default);
            // A do/while reads at least once; on an empty file ReadLine yields null, which the
            // empty check skips.
            do
            {
                string line = sr.ReadLine();
                if (!string.IsNullOrEmpty(line) && !line.StartsWith("|#")) //if line not empty and not commented
                    hTranslation[line.Substring(0, line.IndexOf('|')).Trim()] = line.Substring(line.IndexOf('|') + 1).Trim(); //add to table
            }
            while (!sr.EndOfStream);
            sr.Close();
        }
    }

    /// <summary>
    /// Return object type specific FIXED name from templates file
    /// </summary>
    /// <param name="name">Object type</param>
    /// <returns>String with object type specific FIXED name</returns>
    private string GetFixedFromWildcards(string name)
    {
        // Tests the name against every pattern and yields the mapped names; which match comes
        // first follows Hashtable enumeration order, not file order.
        var query = from DictionaryEntry entry in hTranslation
                    where AD_Utils.IsInWildcards(name, entry.Key.ToString())
                    select entry.Value.ToString();

        // Null when no pattern matches; ProcessChanges then keeps the original property name.
        return query.FirstOrDefault(); //return in case if any wilcard is found
    }
    /// <summary>
    /// Replaces a detail's numeric old and new values with text listing the flags that changed.
    /// Afterwards strOldVal holds the descriptions of bits that were set before and are now
    /// cleared, and strNewVal holds the descriptions of bits that are now set. For example, old 514
    /// (512|2) and new 512 differ only in bit 2, so strOldVal becomes "The user account is
    /// disabled." and strNewVal becomes empty.
    /// </summary>
    private void ChangeUseraccountControlInformation(SQLChangeDetail detail)
    {
        string strOutputValue = string.Empty;

        #region Load correct translation tables
        if (hUacTranslation == null)
        {
            hUacTranslation = GetUAC();
        }
        #endregion

        #region Get Values and Set Values
        try
        {
            #region Old Value
            // An empty value counts as no flags set. This replacement stays in place even if a
            // later conversion fails.
            if (string.IsNullOrEmpty(detail.strOldVal))
                detail.strOldVal = "0";
            #endregion

            #region New Value
            if (string.IsNullOrEmpty(detail.strNewVal))
                detail.strNewVal = "0";
            #endregion

            #region Translation
            string strOld = string.Empty;
            // Descriptions are joined with "; " in Hashtable enumeration order, not in bit order.
            foreach (DictionaryEntry item in hUacTranslation)
            {
                // The keys are boxed UserAccountFlags values; Convert.ToInt32 turns each back into
                // its single-bit mask.
                UserAccountFlags bitsMask = (UserAccountFlags)Convert.ToInt32(item.Key);

                // XOR of the masked old and new values is nonzero only when this bit differs
                // between them; unchanged bits produce no text.
                if (((Convert.ToInt32(detail.strOldVal) & (int)bitsMask)
                    ^ (Convert.ToInt32(detail.strNewVal) & (int)bitsMask)) != 0)
                {
                    if ((Convert.ToInt32(detail.strOldVal) & (int)bitsMask) != 0)
                        strOutputValue = strOutputValue + (string.IsNullOrEmpty(strOutputValue) ? string.Empty : "; ") + hUacTranslation[item.Key]?.ToString();
                    else
                        strOld = strOld + (string.IsNullOrEmpty(strOld) ? string.Empty : "; ") + hUacTranslation[item.Key]?.ToString();
                }
            }
            #endregion

            detail.strOldVal = strOutputValue;
            detail.strNewVal = strOld;
            // Marks the detail as holding a multi-part value.
            detail.bMulti = true; //set Value
        }
        catch (Exception ex)
        {
            // A value that cannot be converted to Int32 ends up here. The detail keeps its
            // original values and bMulti stays unset.
            Trace.TraceInformation("[ObjNameFixer.ChangeUseraccountControlInformation]: {0}", ex);
        }
        #endregion
    }

    /// <summary>
    /// Maps each single-bit flag to its description text. It is built as a new Hashtable, and its
    /// keys feed both the mask and the lookup in ChangeUseraccountControlInformation.
    /// </summary>
    private static Hashtable GetUAC()
    {
        return new Hashtable()
        {
            {UserAccountFlags.UfScript, "The logon script is executed."},
            {UserAccountFlags.UfAccountdisable, "The user account is disabled."},
            {UserAccountFlags.Reserved4, "Reserved"},
            {UserAccountFlags.UfHomedirRequired, "The home folder is required. This flag is ignored in LDAP because LDAP does not support the home folder attribute."},
            {UserAccountFlags.UfLockout, "The user is locked out."},
            {UserAccountFlags.UfPasswdNotreqd, "No password is required."},
            {UserAccountFlags.UfPasswdCantChange, "The user cannot change the password. This is a permission on the user's object for NT-Security based path names; this flag cannot be set if UF_PASSWD_NOTREQD is set."},
            {UserAccountFlags.UfEncryptedTextPasswordAllowed, "Reserved."},
            {UserAccountFlags.UfTempDuplicateAccount, "This account is for users whose primary account is in another domain. This account provides sign-in access to the user's primary account and cannot grant access to the back to the primary account. Also known as a local user account."},
            {UserAccountFlags.UfNormalAccount, "This account represents a typical sign-in name account."},
            {UserAccountFlags.Reserved400, "Reserved."},
            {UserAccountFlags.UfInterdomainTrustAccount, "This account is permitted to trust other NT domains."},
            {UserAccountFlags.UfWorkstationTrustAccount, "This is a computer account for a Windows workstation running the NETLOGON network service. A domain controller might be the only one with this account. To access domain resources, the computer must have another account, both accounts must have the same name."},
            {UserAccountFlags.UfServerTrustAccount, "This is a computer account for a computer running Microsoft Windows NT 4.0 Backup Domain Controller. A domain controller might have this account."},
            {UserAccountFlags.Reserved4000, "Reserved."},
            {UserAccountFlags.Reserved8000, "Reserved."},
            {UserAccountFlags.UfDontExpirePasswd, "The password for the account will never expire. This flag applies only to domains."},
            {UserAccountFlags.UfMnsLogonAccount, "This is an MN logon account. This flag is ignored in LDAP because LDAP does not support the scriptPath attribute."},
            {UserAccountFlags.UfSmartcardRequired, "The user must sign in using a smart card."},
            {UserAccountFlags.UfTrustedForDelegation, "The service account (user or computer account), under which a service runs, is trusted for Kerberos delegation. Any such service can impersonate a client requesting the service. This flag applies only to domains."},
            {UserAccountFlags.UfNotDelegated, "The security context of the user is not delegated to a service even if the service account is set as trusted for Kerberos delegation. This flag applies only to domains."},
            {UserAccountFlags.UfUseDesKeyOnly, "Restrict this principal to use only Data Encryption Standard (DES) encryption types for keys. This flag exists in the userAccountControl field of an account. It is not the same as the msDS-SupportedEncryptionTypes attribute, which also contains flags specifying encryption types. The following encryption methods are supported: DES-CBC-CRC, DES-CBC-MD5, RC4-HMAC-NT, AES128-CTS-HMAC-SHA1-96, AES256-CTS-HMAC-SHA1-96."},
            {UserAccountFlags.UfDontRequirePreauth, "This account does not require Kerberos pre-authenticate for signing (in LvlObject)."},
            {UserAccountFlags.UfPasswordExpired, "User password has been expired (in LvlObject)."},
            {UserAccountFlags.UfTrustedToAuthenticateForDelegation, "The account is enabled for delegation. This is a security-sensitive setting; accounts with this option enabled should be tightly controlled."},
            {UserAccountFlags.Reserved2000000, "Reserved"},
            {UserAccountFlags.Reserved4000000, "Reserved"},
            {UserAccountFlags.Reserved8000000, "Reserved"},
            {UserAccountFlags.Reserved10000000, "Reserved"},
            {UserAccountFlags.Reserved20000000, "Reserved"},
            {UserAccountFlags.Reserved40000000, "Reserved"}
        };
    }
    #endregion
    #region Public Methods
    /// <summary>
    /// Replaces property names using the templates file and removes modifications left without details
    /// </summary>
    /// <param name="ol">Changes to process</param>
    public void ProcessChanges(List<SQLChange> ol)
    {
        // The templates table is reloaded on each call, so edits to the file take effect on the
        // next run.
        ct.ThrowIfCancellationRequested();
        TranslationLoad();
        // Iterates backwards so that RemoveAt(i) shifts only entries that have already been
        // visited.
        for (int i = ol.Count - 1; i >= 0; i--)
        {
            ct.ThrowIfCancellationRequested();
            SQLChange change = ol[i];
            for (int j = change.arrDetails.Count - 1; j >= 0; j--)
            {
                ct.ThrowIfCancellationRequested();
                var detail = change.arrDetails[j];
                // The account-control check compares the property name before it is renamed;
                // renaming first would make this match fail.
                if (string.CompareOrdinal(detail.strPropName, ResourceStrings2.GetString(-49801204)) == 0)
                    ChangeUseraccountControlInformation(detail);
                // The lookup key is "objectType/propertyName", so patterns in the templates file
                // can target a property of one object type.
                string value = GetFixedFromWildcards(change.strObjectType + @"/" + detail.strPropName);
                detail.strPropName = value ?? detail.strPropName;
            }
            // The inner loop never removes details, so only changes that came in with no details
            // are dropped here.
            if (change.ctChangeType == ChangeType.ctModify && change.arrDetails.Count == 0) //if attributes array is empty
                ol.RemoveAt(i);
        }
    }
    #endregion


    /// <summary>
    /// Merge-joins two snapshot files. The files must be sorted by record path, ordinal and
    /// case-insensitive. A path only in file2 gives an add, a path only in file1 gives a remove,
    /// and a path in both gives whatever BuildChange returns, or nothing when it returns null. For
    /// example, file1 [A, C] and file2 [A, B] give A compared, then add B, then remove C.
    /// </summary>
    public IEnumerable<SQLChange> CompareSnapshots(string file1, string file2)
    {
        ct.ThrowIfCancellationRequested();
        List<SQLChange> answer = new List<SQLChange>();
        // When either file name is null or empty, the result is an empty list and no file is read.
        if (string.IsNullOrEmpty(file1) || string.IsNullOrEmpty(file2))
            return answer;
        IEnumerator<string> enumerator1 = Zipper.ReadFile(file1).GetEnumerator();
        IEnumerator<string> enumerator2 = Zipper.ReadFile(file2).GetEnumerator();
        bool haveNext1 = enumerator1.MoveNext();
        bool haveNext2 = enumerator2.MoveNext();
        while (haveNext1 || haveNext2)
        {
            ct.ThrowIfCancellationRequested();
            string current1 = enumerator1.Current;
            string current2 = enumerator2.Current;
            // Once a side is exhausted, its Current is not used; the remaining records of the
            // other side are emitted alone.
            if (current1 == null || !haveNext1)
            {
                answer.Add(ConstructHashInfo(new DirectoryRecord(current2)));
                haveNext2 = enumerator2.MoveNext();
                continue;
            }
            if (current2 == null || !haveNext2)
            {
                answer.Add(RemoveHashInfo(new DirectoryRecord(current1)));
                haveNext1 = enumerator1.MoveNext();
                continue;
            }
            DirectoryRecord di1 = new DirectoryRecord(current1);
            DirectoryRecord di2 = new DirectoryRecord(current2);
            // The comparison must match the sort order of the files, or matching records would be
            // reported as a remove plus an add.
            int num = string.Compare(di1.Path, di2.Path, StringComparison.OrdinalIgnoreCase);
            if (num > 0)
            {
                answer.Add(ConstructHashInfo(di2));
                haveNext2 = enumerator2.MoveNext();
                continue;
            }
            if (num < 0)
            {
                answer.Add(RemoveHashInfo(di1));
                haveNext1 = enumerator1.MoveNext();
                continue;
            }
            // Attributes are parsed only for records whose paths match, since records seen only on
            // one side are handled by the helpers below.
            di1.ParseAttributes();
            di2.ParseAttributes();
            SQLChange obj = di1.BuildChange(di2);
            if (obj != null)
            {
                answer.Add(obj);
            }
            // Both sides advance after a match, so each path is compared at most once.
            haveNext1 = enumerator1.MoveNext();
            haveNext2 = enumerator2.MoveNext();
        }
        return answer;
    }

    /// <summary>
    /// Builds an add change from a record that exists only in the second snapshot. The record's
    /// Path is stored as the object GUID.
    /// </summary>
    private static SQLChange ConstructHashInfo(DirectoryRecord di)
    {
        di.ParseAttributes();
        SQLChange item = new SQLChange
        {
            ctChangeType = ChangeType.ctAdd,
            strObjectPath = di.ObjectPath,
            strObjectType = di.ObjectType
        };
        // The time is parsed from the new change's own WhenChanged value, not taken from the
        // record.
        item.when = Ellavan.SQLA.Common.Utils.Repository_Utils.ParseDateTime(item.WhenChanged);
        item.strObjectGuid = di.Path;
        item.ObjectId = di.ObjectId;
        return item;
    }

    /// <summary>
    /// Same as ConstructHashInfo but marks the change as a remove, for a record found only in the
    /// first snapshot.
    /// </summary>
    private static SQLChange RemoveHashInfo(DirectoryRecord di)
    {
        di.ParseAttributes();
        SQLChange item = new SQLChange
        {
            ctChangeType = ChangeType.ctRemove,
            strObjectPath = di.ObjectPath,
            strObjectType = di.ObjectType
        };
        item.when = Ellavan.SQLA.Common.Utils.Repository_Utils.ParseDateTime(item.WhenChanged);
        item.strObjectGuid = di.Path;
        item.ObjectId = di.ObjectId;
        return item;
    }

    /// <summary>
    /// Each member is one bit, from 2^0 to 2^30, so a masked test isolates exactly one flag.
    /// </summary>
    private enum UserAccountFlags : int
    {
        UfScript = 1,
        UfAccountdisable = 2,
        Reserved4 = 4,
        UfHomedirRequired = 8,
        UfLockout = 16,
        UfPasswdNotreqd = 32,
        UfPasswdCantChange = 64,
        UfEncryptedTextPasswordAllowed = 128,
        UfTempDuplicateAccount = 256,
        UfNormalAccount = 512,
        Reserved400 = 1024,
        UfInterdomainTrustAccount = 2048,
        UfWorkstationTrustAccount = 4096,
        UfServerTrustAccount = 8192,
        Reserved4000 = 16384,
        Reserved8000 = 32768,
        UfDontExpirePasswd = 65536,
        UfMnsLogonAccount = 131072,
        UfSmartcardRequired = 262144,
        UfTrustedForDelegation = 524288,
        UfNotDelegated = 1048576,
        UfUseDesKeyOnly = 2097152,
        UfDontRequirePreauth = 4194304,
        UfPasswordExpired = 8388608,
        UfTrustedToAuthenticateForDelegation = 16777216,
        Reserved2000000 = 33554432,
        Reserved4000000 = 67108864,
        Reserved8000000 = 134217728,
        Reserved10000000 = 268435456,
        Reserved20000000 = 536870912,
        Reserved40000000 = 1073741824,
    }
}
#endregion

/*
 * Turns relative data paths into full paths using a base directory and a table of named aliases.
 * It also builds a network credential from an account name and password, gets an access token for
 * it from an impersonation helper, and releases that token's handle on dispose. Last, it binds to
 * a directory service through ntdsapi and converts object names between formats with DsCrackNames.
 * A translator must be bound, or hold a handle, before its conversions can contact a server;
 * Dispose or Unbind releases the binding.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;

internal sealed class DataPathResolver2 : Ellavan.Common.DataPathResolver.IDataPathResolver
{
    /// <summary>
    /// Worked out once in the constructor and always kept as a full path; every relative result is
    /// combined with it.
    /// </summary>
    private readonly string baseDataPath;
    /// <summary>
    /// Keys are alias prefixes and values are target directories that may hold environment
    /// variables, expanded on each resolution; the empty key, if present, supplies the base path.
    /// </summary>
    private readonly IDictionary<string, string> aliases;
    public DataPathResolver2(IDictionary<string, string> aliases)
    {
        if (aliases == null)
        {
            throw new System.ArgumentNullException(ResourceStrings.Lookup(1475265643));
        }
        this.aliases = aliases;
        this.baseDataPath = aliases.ContainsKey(string.Empty) ? Environment.ExpandEnvironmentVariables(aliases[string.Empty]) : Ellavan.Common.DataPathResolver.DefaultDataPathResolver.Instance.GetBaseDataPath();
        // A relative base is anchored under the expanded directory looked up from resources, so
        // the base never depends on the current working directory.
        if (!Path.IsPathRooted(this.baseDataPath))
        {
            this.baseDataPath = Path.Combine(Environment.ExpandEnvironmentVariables(ResourceStrings.Lookup(1475265564)), this.baseDataPath);
        }
        this.baseDataPath = PathHelper.ConvertToFullPath(this.baseDataPath);
    }

    public string GetBaseDataPath()
    {
        return this.baseDataPath;
    }

    /// <summary>
    /// Example: with aliases {"logs" -&gt; "D:\Logs"}, the input "logs\app\x.txt" splits into alias
    /// "logs" and rest "app\x.txt", which gives "D:\Logs\app\x.txt". A relative input that matches
    /// no alias is combined with the base path instead.
    /// </summary>
    public string ResolveDataPath(string subPath)
    {
        subPath = Environment.ExpandEnvironmentVariables(subPath);
        if (System.IO.Path.IsPathRooted(subPath))
        {
            return PathHelper.ConvertToFullPath(subPath);
        }
        string text;
        string path;
        this.SplitAlias(subPath, out text, out path);
        // The lookup cannot miss, because SplitAlias only returns keys taken from this same
        // dictionary; an alias whose value is relative still ends up under the base path on the
        // next line.
        string text2 = (!text.Equals(string.Empty)) ? System.IO.Path.Combine(Environment.ExpandEnvironmentVariables(this.aliases[text]), path) : path;
        return PathHelper.ConvertToFullPath(System.IO.Path.IsPathRooted(text2) ? text2 : System.IO.Path.Combine(this.GetBaseDataPath(), text2));
    }

    /// <summary>
    /// Matches whole path components with a case-sensitive comparison. Example: base "data" matches
    /// "data" and "data\x" but not "database".
    /// </summary>
    private static bool StartsWithPath(string path, string basePath)
    {
        if (path.IndexOf(basePath) != 0)
        {
            return false;
        }
        if (path.Length == basePath.Length)
        {
            return true;
        }
        return path[basePath.Length] == System.IO.Path.DirectorySeparatorChar;
    }

    /// <summary>
    /// Only one leading separator is removed, so the rest joins cleanly with Path.Combine.
    /// </summary>
    private static string TrimLeadingSeparator(string path)
    {
        char directorySeparatorChar = Path.DirectorySeparatorChar;
        if (path.StartsWith(directorySeparatorChar.ToString()))
        {
            return path.Substring(1);
        }
        return path;
    }

    /// <summary>
    /// Picks the longest key that matches a whole-component prefix. Example: with keys "a" and
    /// "a\b", the path "a\b\c" gives alias "a\b" and sub-path "c". The empty key never wins because
    /// it is never longer than the starting value.
    /// </summary>
    private void SplitAlias(string path, out string alias, out string subPath)
    {
        alias = string.Empty;
        subPath = string.Empty;
        foreach (string current in this.aliases.Keys)
        {
            if (!StartsWithPath(path, current))
            {
                continue;
            }
            if (current.Length > alias.Length)
            {
                alias = current;
            }
        }
        subPath = TrimLeadingSeparator(path.Substring(alias.Length));
    }
}

internal sealed class UserImpersonator : IResultProvider
{
    private const int LogonNewCredentials = 9;

    private string accountName;
    private string password;
    public UserImpersonator(string accountName, string password)
    {
        this.accountName = accountName;
        this.password = password;
    }

    internal static NetworkCredential ParseCredential(string accountName, string password)
    {
        string text = accountName;
        string domain = null;
        if (text.Contains(ResourceStrings.Lookup(1475271271)))
        {
            string[] array = text.Split(new char[]
            {
                '\\'
            });
            if (array.Length == 2)
            {
                text = array[1];
                domain = array[0];
            }
        }
        return new NetworkCredential(text, password, domain);
    }

    /// <summary>
    /// Passes the parsed user and domain, the original password and the constant above to the
    /// helper. A Win32Exception is traced as a warning and turns into a null result, so callers
    /// must check for null; other exceptions propagate.
    /// </summary>
    public AccessToken GetResult()
    {
        AccessToken result;
        NetworkCredential networkCredential = ParseCredential(this.accountName, this.password);
        try
        {
            result = Ellavan.IUT.Library.ImpersonateHelper.tk(networkCredential.UserName, networkCredential.Domain, this.password, LogonNewCredentials);
        }
        catch (Win32Exception ex)
        {
            System.Diagnostics.Trace.TraceWarning(ResourceStrings.Lookup(1475276314), new object[]
            {
                ex
            });
            result = null;
        }
        return result;
    }
}

internal sealed class AccessToken : ELMLib.Impersonation.IImpersonationToken
{
    /// <summary>
    /// This instance owns the handle, and Dispose releases it.
    /// </summary>
    private IntPtr handle;
    internal AccessToken(IntPtr userHandle)
    {
        this.handle = userHandle;
    }

    public IntPtr GetHandle()
    {
        return this.handle;
    }

    public IntPtr TokenHandle
    {
        get { return this.handle; }
    }

    public void Dispose()
    {
        this.Dispose(true);
        System.GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Zero and the special NativeMethods value are skipped rather than released, and any exception
    /// thrown during release is swallowed so that Dispose never throws.
    /// </summary>
    protected void Dispose(bool disposing)
    {
        if (this.handle == System.IntPtr.Zero)
        {
            return;
        }
        if (this.handle == Ellavan.IUT.Library.NativeMethods.ui)
        {
            return;
        }
        try
        {
            Ellavan.IUT.Library.NativeMethods.um(this.handle);
        }
        catch
        {
        }
    }
}

internal sealed class DirectoryNameTranslator : IDisposable
{
    /// <summary>
    /// Zero means unbound; ConvertName then falls back to purely syntactic conversion.
    /// </summary>
    private IntPtr handle = System.IntPtr.Zero;
    public DirectoryNameTranslator(IntPtr hDs)
    {
        this.handle = hDs;
    }
    /// <summary>
    /// DsBind is given a null controller name and the domain name or address. Any nonzero result is
    /// raised as a Win32Exception by CheckBindResult, so the constructor never returns without a
    /// bound handle.
    /// </summary>
    public DirectoryNameTranslator(string netbiosDomainNameOrAddress)
    {
        uint dwRet = DsBind(null, netbiosDomainNameOrAddress, out this.handle);
        CheckBindResult(dwRet, netbiosDomainNameOrAddress);
    }
    /// <summary>
    /// The current binding is released first, and the new handle is then owned and later unbound by
    /// this instance.
    /// </summary>
    public void SetHandle(IntPtr hDSDest)
    {
        Unbind();
        this.handle = hDSDest;
    }
    public IntPtr GetHandleValue()
    {
        IntPtr result = this.handle;
        return result;
    }
    /// <summary>
    /// The handle is reset to zero, so repeated calls and a later Dispose do nothing.
    /// </summary>
    public void Unbind()
    {
        if (System.IntPtr.Zero != this.handle)
        {
            DirectoryNameTranslator.DsUnBind(ref this.handle);
            this.handle = System.IntPtr.Zero;
        }
    }
    public void Dispose()
    {
        this.Unbind();
        GC.SuppressFinalize(this);
    }
    public string ConvertName(string source)
    {
        // Converts a distinguished name such as "CN=u,OU=x,DC=corp,DC=com" to canonical form
        // "corp.com/x/u". Without a binding only the syntactic mapping is asked for, so no server
        // is contacted.
        NameSyntax flags = (this.handle == System.IntPtr.Zero) ? NameSyntax.DS_NAME_FLAG_SYNTACTICAL_ONLY : NameSyntax.DS_NAME_NO_FLAGS;
        try
        {
            return DirectoryNameTranslator.CrackName(this.handle, source, flags, NameFormat.DS_FQDN_1779_NAME, NameFormat.DS_CANONICAL_NAME);
        }
        catch (InvalidCastException ex)
        {
            // The failure is re-raised with a localized message that names the input, while
            // keeping the exception type callers already expect.
            throw new InvalidCastException(string.Format(LocalizedStrings.GetLocalizedString04(), source, ex.Message));
        }
    }
    /// <summary>
    /// Converts a canonical name back to a distinguished name.
    /// </summary>
    public string ConvertToDisplayName(string sAMAccountName)
    {
        try
        {
            return DirectoryNameTranslator.CrackName(this.handle, sAMAccountName, NameSyntax.DS_NAME_NO_FLAGS, NameFormat.DS_CANONICAL_NAME, NameFormat.DS_FQDN_1779_NAME);
        }
        catch (InvalidCastException ex)
        {
            throw new InvalidCastException(string.Format(LocalizedStrings.GetLocalizedString03(), sAMAccountName, ex.Message));
        }
    }
    public string ConvertToCanonicalName(string canonicalName)
    {
        try
        {
            return DirectoryNameTranslator.CrackName(this.handle, canonicalName, NameSyntax.DS_NAME_NO_FLAGS, NameFormat.DS_CANONICAL_NAME, NameFormat.DS_NT4_ACCOUNT_NAME);
        }
        catch (InvalidCastException ex)
        {
            throw new InvalidCastException(string.Format(LocalizedStrings.GetLocalizedString02(), canonicalName, ex.Message));
        }
    }

    [DllImport("ntdsapi.dll", EntryPoint = "DsCrackNames", CharSet = CharSet.Auto)]
    private static extern uint DsCrackNames(IntPtr hDs, NameSyntax flags, NameFormat formatOffered, NameFormat formatDesired, uint cNames, string[] rpNames, out IntPtr ppResult);

    [DllImport("ntdsapi.dll", EntryPoint = "DsFreeNameResult", CharSet = CharSet.Auto)]
    private static extern void DsFreeNameResult(IntPtr pResult);

    [DllImport("ntdsapi.dll", EntryPoint = "DsBind", CharSet = CharSet.Auto)]
    private static extern uint DsBind(string domainControllerName, string dnsDomainName, out IntPtr phDS);

    [DllImport("ntdsapi.dll", EntryPoint = "DsUnBind", CharSet = CharSet.Auto)]
    private static extern uint DsUnBind(ref IntPtr phDS);

    /// <summary>
    /// A nonzero return is thrown before the output pointer is read. Each item is copied into
    /// managed structs, including its strings, before the finally block frees the native buffer, so
    /// the returned array stays valid afterwards.
    /// </summary>
    private static NameResultItem[] CrackNames(IntPtr hDs, NameSyntax flags, NameFormat formatOffered, NameFormat formatDesired, string[] names)
    {
        NameResultItem[] result;
        IntPtr rItems;
        uint dwRet = DirectoryNameTranslator.DsCrackNames(hDs, flags, formatOffered, formatDesired, (uint)((names != null) ? names.Length : 0), names, out rItems);
        if (dwRet != 0u)
        {
            throw new System.ComponentModel.Win32Exception((int)dwRet);
        }
        try
        {
            DS_NAME_RESULT nameResult = (DS_NAME_RESULT)Marshal.PtrToStructure(rItems, typeof(DS_NAME_RESULT));
            result = new NameResultItem[(int)nameResult.cItems];
            Type itemType = typeof(NameResultItem);
            int itemSize = Marshal.SizeOf(itemType);
            for (uint num = 0u; num < nameResult.cItems; num++)
            {
                // Items are laid out one after another, each the marshaled size apart; with 8-byte
                // pointers an item takes 24 bytes, so item 2 starts at rItems + 48.
                IntPtr ptr = new IntPtr(nameResult.rItems.ToInt64() + (num * itemSize));
                result[(int)num] = (NameResultItem)Marshal.PtrToStructure(ptr, itemType);
            }
        }
        finally
        {
            DirectoryNameTranslator.DsFreeNameResult(rItems);
        }
        return result;
    }
    /// <summary>
    /// Null or empty input returns an empty string without calling the API. Only one name is sent,
    /// so only the first result item is read.
    /// </summary>
    private static string CrackName(IntPtr hDs, string source, NameSyntax flags, NameFormat formatOffered, NameFormat formatDesired)
    {
        if (string.IsNullOrEmpty(source))
        {
            return string.Empty;
        }
        string[] names = new string[]
        {
            source
        };
        NameResultItem[] array = DirectoryNameTranslator.CrackNames(hDs, flags, formatOffered, formatDesired, names);
        if (array == null)
        {
            return string.Empty;
        }
        return DirectoryNameTranslator.GetNameFromResult(array[0]);
    }
    /// <summary>
    /// A nonzero item status becomes an InvalidCastException; the public conversion methods catch
    /// that type and add the input to its message.
    /// </summary>
    private static string GetNameFromResult(NameResultItem item)
    {
        string result = string.Empty;
        if ((int)item.status != 0)
        {
            throw new InvalidCastException(DirectoryNameTranslator.GetNameErrorMessage(item.status));
        }
        if (item.name != null)
        {
            result = item.name;
        }
        return result;
    }
    /// <summary>
    /// The bind error message is built from a localized prefix, the target name (or a looked-up
    /// placeholder when it is null) and the system text for the code.
    /// </summary>
    private static void CheckBindResult(uint dw, string resource)
    {
        if (dw != 0u)
        {
            string message = string.Format(ResourceStrings.Lookup(1475271239), new object[]
            {
                LocalizedStrings.GetLocalizedString01(),
                resource ?? ResourceStrings.Lookup(1475271282),
                DirectoryNameTranslator.GetErrorMessage((int)dw)
            });
            throw new System.ComponentModel.Win32Exception((int)dw, message);
        }
    }
    private static string GetErrorMessage(int err)
    {
        return new System.ComponentModel.Win32Exception(err).Message;
    }
    private static string GetNameErrorMessage(NameError errorCode)
    {
        if (errorCode == NameError.DS_NAME_NO_ERROR)
        {
            return string.Empty;
        }
        return string.Format(LocalizedStrings.GetLocalizedString05(), new object[]
        {
            errorCode.ToString()
        });
    }

    /// <summary>
    /// These values are passed straight to DsCrackNames, so they must match the native name-format
    /// constants.
    /// </summary>
    private enum NameFormat : int
    {
        DS_UNKNOWN_NAME = 0,
        DS_FQDN_1779_NAME = 1,
        DS_NT4_ACCOUNT_NAME = 2,
        DS_DISPLAY_NAME = 3,
        DS_UNIQUE_ID_NAME = 6,
        DS_CANONICAL_NAME = 7,
        DS_USER_PRINCIPAL_NAME = 8,
        DS_CANONICAL_NAME_EX = 9,
        DS_SERVICE_PRINCIPAL_NAME = 10,
        DS_SID_OR_SID_HISTORY_NAME = 11,
        DS_DNS_DOMAIN_NAME = 12
    }

    private enum NameSyntax : int
    {
        DS_NAME_NO_FLAGS = 0,
        DS_NAME_FLAG_SYNTACTICAL_ONLY = 1,
        DS_NAME_FLAG_EVAL_AT_DC = 2,
        DS_NAME_FLAG_GCVERIFY = 4,
        DS_NAME_FLAG_TRUST_REFERRAL = 8
    }

    /// <summary>
    /// The field order and types must match the native result layout that PtrToStructure reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct DS_NAME_RESULT
    {
        public uint cItems;
        public IntPtr rItems;
    }
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private struct NameResultItem
    {
        public NameError status;
        public string domain;
        public string name;
    }
    private enum NameError : int
    {
        DS_NAME_NO_ERROR = 0,
        DS_NAME_ERROR_RESOLVING = 1,
        DS_NAME_ERROR_NOT_FOUND = 2,
        DS_NAME_ERROR_NOT_UNIQUE = 3,
        DS_NAME_ERROR_NO_MAPPING = 4,
        DS_NAME_ERROR_DOMAIN_ONLY = 5,
        DS_NAME_ERROR_NO_SYNTACTICAL_MAPPING = 6,
        DS_NAME_ERROR_TRUST_REFERRAL = 7
    }
}

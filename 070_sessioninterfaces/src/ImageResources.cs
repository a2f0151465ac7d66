using System.Drawing;

/// <summary>
/// The resource accessor of this library, which was not shipped with its resources. Its texts
/// are looked up by hidden names, so each member returns its own name as text: nothing is
/// decoded. Its images are not there, so those members return null and controls show none.
/// </summary>
internal static class ImageResources
{
    internal static string Error
    {
        get { return "Error"; }
    }

    internal static string lb() { return "lb"; }
    internal static string lc() { return "lc"; }
    internal static string ld() { return "ld"; }
    internal static string lg() { return "lg"; }
    internal static string lk() { return "lk"; }
    internal static string kt() { return "kt"; }

    internal static Image mc()
    {
        return null;
    }

    internal static string GetMessageBoxCaption() { return "GetMessageBoxCaption"; }
    internal static string GetCannotOpenDialogMessage() { return "GetCannotOpenDialogMessage"; }
    internal static string GetCannotRunCommandMessage() { return "GetCannotRunCommandMessage"; }
    internal static string GetSessionLabel() { return "GetSessionLabel"; }
    internal static string GetSuccessStatus() { return "GetSuccessStatus"; }
    internal static string GetErrorStatus() { return "GetErrorStatus"; }
    internal static string GetWarningStatus() { return "GetWarningStatus"; }
    internal static string GetDatesNotFall() { return "GetDatesNotFall"; }
    internal static Bitmap GetSuccess() { return null; }
    internal static Bitmap GetError() { return null; }
    internal static Bitmap GetWarning() { return null; }
    internal static string GetSubscriptionFolderName() { return "GetSubscriptionFolderName"; }
    internal static string GetEMCInstallationDateRegKey() { return "GetEMCInstallationDateRegKey"; }
    internal static string VersionRegistryPath() { return "VersionRegistryPath"; }
}

/// <summary>
/// Nothing calls through this contract of UncPathValidator, so it carries no members.
/// </summary>
internal interface ITextLookup
{
}

/// <summary>
/// DsCrackNames options (DS_NAME_FLAGS).
/// </summary>
internal enum NameFlags
{
    DS_NAME_NO_FLAGS = 0x0,
    DS_NAME_FLAG_SYNTACTICAL_ONLY = 0x1
}

/// <summary>
/// DsCrackNames name formats (DS_NAME_FORMAT).
/// </summary>
internal enum NameFormat2
{
    DS_FQDN_1779_NAME = 1,
    DS_NT4_ACCOUNT_NAME = 2,
    DS_CANONICAL_NAME = 7
}

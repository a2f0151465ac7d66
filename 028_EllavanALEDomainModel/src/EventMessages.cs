using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

/// <summary>
/// Строго типизированный класс ресурсов с текстами описаний событий.
/// </summary>
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
[DebuggerNonUserCode]
internal sealed class EventMessages
{
    private static ResourceManager _resourceManager;
    private static CultureInfo _resourceCulture;

    internal static ResourceManager GetResourceManager()
    {
        if (_resourceManager == null)
        {
            _resourceManager = new ResourceManager("Ellavan.ALE.DomainModel.Properties.Resources", typeof(EventMessages).Assembly);
        }

        return _resourceManager;
    }

    internal static CultureInfo GetResourceCulture()
    {
        return _resourceCulture;
    }

    internal static void SetResourceCulture(CultureInfo culture)
    {
        _resourceCulture = culture;
    }

    internal static string GetFailedLogonFormat()
    {
        return GetResourceManager().GetString("FailedLogonDescription", _resourceCulture);
    }

    internal static string GetKerberosFormat()
    {
        return GetResourceManager().GetString("KerberosAuthenticationFailedDescription", _resourceCulture);
    }

    internal static string GetLockoutFormat()
    {
        return GetResourceManager().GetString("LockoutDescription", _resourceCulture);
    }

    internal static string GetAuthenticationInfoIncorrectMessage()
    {
        return GetResourceManager().GetString("AuthenticationInfoIsWrongStatusText", _resourceCulture);
    }

    internal static string GetUnauthorizedWorkstationMessage()
    {
        return GetResourceManager().GetString("WorkstationRestictedStatusText", _resourceCulture);
    }

    internal static string GetOutsideAuthorizedHoursMessage()
    {
        return GetResourceManager().GetString("LogonHoursRestrictedStatusText", _resourceCulture);
    }

    internal static string GetAccountDisabledMessage()
    {
        return GetResourceManager().GetString("AccountDisabledStatusText", _resourceCulture);
    }

    internal static string GetAccountExpiredMessage()
    {
        return GetResourceManager().GetString("AccountExpiredStatusText", _resourceCulture);
    }

    internal static string GetAccountLockedOutMessage()
    {
        return GetResourceManager().GetString("UserIsLockedOutStatusText", _resourceCulture);
    }

    internal static string GetUsernameMisspelledMessage()
    {
        return GetResourceManager().GetString("BadUsernameOrPasswordStatusText", _resourceCulture);
    }

    internal static string GetPasswordExpiredMessage()
    {
        return GetResourceManager().GetString("PasswordExpiredStatusText", _resourceCulture);
    }

    internal static string GetPasswordIncorrectMessage()
    {
        return GetResourceManager().GetString("PasswordIsWrongStatusText", _resourceCulture);
    }

    internal static string GetChangePasswordNextLogonMessage()
    {
        return GetResourceManager().GetString("PasswordMustBeChangedStatusText", _resourceCulture);
    }
}

/*
 * Reads a boolean from the DisableSending setting. A missing value gives true, a parsable value
 * gives itself, and anything else gives false.
 */
using EllaVan.CommonHelper;

internal static class SettingsFlagReader
{
    public static bool ReadFlag()
    {
        string value;

        if (!ConsoleRegistryAccessor.TryGetValue<string>(RegistryKey.LicenseStatisticSendingRegKey.DisableSending, out value))
        {
            return true;
        }

        bool flag;

        if (bool.TryParse(value, out flag))
        {
            return flag;
        }

        return false;
    }
}

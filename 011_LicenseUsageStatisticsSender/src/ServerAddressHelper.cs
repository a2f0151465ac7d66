/*
 * Exposes the default statistics URL and a base address built from that URL.
 */
using System;

internal static class ServerAddressHelper
{
    public static string GetDefaultUrl()
    {
        return RegistryKey.LicenseStatisticSendingRegKey.StatUploadedURL;
    }

    public static string GetBaseAddress()
    {
        var uri = new Uri(RegistryKey.LicenseStatisticSendingRegKey.StatUploadedURL);

        // Uri.Host excludes the port, so the port and path of the default URL are both dropped.
        return String.Format("{0}://{1}", uri.Scheme, uri.Host);
    }
}

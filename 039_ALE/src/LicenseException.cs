using System;
using Ellavan.ALE.Infrastructure.API;

/// <summary>
/// The licence could not be read or verified; its message is shown as the licence info.
/// </summary>
internal sealed class LicenseException : AleException
{
    public LicenseException(string message)
        : base(message)
    {
    }

    public LicenseException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

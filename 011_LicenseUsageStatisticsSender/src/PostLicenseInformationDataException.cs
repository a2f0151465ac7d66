using System;

/// <summary>
/// The licence usage information could not be posted to the statistics server.
/// </summary>
internal sealed class PostLicenseInformationDataException : Exception
{
    public PostLicenseInformationDataException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

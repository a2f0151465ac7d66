using System;
using System.Web.Services.Protocols;

/// <summary>
/// A server fault that names the parent of the item (the parent is missing): the caller may create it and try again.
/// </summary>
internal sealed class TransientFaultException : Exception
{
    public TransientFaultException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// A server fault that names the item itself (it is there already).
/// </summary>
internal sealed class GeneralFaultException : Exception
{
    public GeneralFaultException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// A failure that may pass when the call is made again.
/// </summary>
internal class RetryableException : Exception
{
    public RetryableException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// The known server-side failure of an upload (the cache refresh plan command), worth one more try.
/// </summary>
internal sealed class UnknownServerErrorException : RetryableException
{
    public UnknownServerErrorException(SoapException innerException)
        : base(innerException.Message, innerException)
    {
    }
}

internal static class SettingExceptions
{
    /// <summary>
    /// A setting read that has neither a value nor a default.
    /// </summary>
    internal sealed class SettingNotSetException : Exception
    {
        public SettingNotSetException(string name)
            : base(name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    /// <summary>
    /// A setting given a text its type does not take.
    /// </summary>
    internal sealed class InvalidSettingValueException : Exception
    {
        public InvalidSettingValueException(string name, string value, Exception innerException)
            : base(name + "=" + value, innerException)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }
}

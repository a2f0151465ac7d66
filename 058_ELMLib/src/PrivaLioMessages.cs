namespace PrivaLio.Resources
{
    /// <summary>
    /// PrivaLio's message resources, which 053 does not carry; only the text SmtpMailer reads.
    /// Its home is 053 (PrivaLio): kept internal here until it is there.
    /// </summary>
    internal static class Messages
    {
        internal static string SmtpInvalidUserFormat
        {
            get { return "The SMTP user name must be \"user\" or \"domain\\user\"."; }
        }
    }
}

namespace PrivaLio.Resources
{
    /// <summary>
    /// PrivaLio's message resources; only the text 058's SmtpMailer reads.
    /// </summary>
    public static class Messages
    {
        public static string SmtpInvalidUserFormat
        {
            get { return "The SMTP user name must be \"user\" or \"domain\\user\"."; }
        }
    }
}

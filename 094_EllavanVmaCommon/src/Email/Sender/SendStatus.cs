namespace Ellavan.Vma.Common.Email.Sender
{
    /// <summary>
    /// What the e-mail component answered to a send. Written from its caller (EmailSenderHelper).
    /// </summary>
    public enum SendStatus
    {
        Unknown,
        IsNull,
        Accepted,
        Busy,
        Error,
        Disabled,
        NotConfigured
    }
}

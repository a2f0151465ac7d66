/*
 * An address with its error text, as listed in SendEmailResult.RecepientsStatus.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    public class SendStatusItem
    {
        public string Error { get; set; }

        public string Address { get; set; }
    }
}

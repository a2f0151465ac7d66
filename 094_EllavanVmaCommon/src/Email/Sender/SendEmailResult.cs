/*
 * Outcome of a send, built by EmailSenderHelper.ProcessSendResult from the result node the email
 * component returns.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    using System.Collections.Generic;

    public class SendEmailResult
    {
        public int ErrorCode { get; set; }

        public SendStatus Status { get; set; }

        public IEnumerable<SendStatusItem> RecepientsStatus { get; set; }
    }
}

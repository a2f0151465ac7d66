/*
 * Holds values written as attributes of the summary data node, which goes to the email client with
 * the sending options.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    internal class SummaryDataArgs
    {
        public bool IsFirstCollection { get; set; }

        public bool CompressAttachment { get; set; }

        public bool SendChangesInAttachment { get; set; }

        public string State { get; set; }

        public string EmailSubject { get; set; }

        public string AttachmentFileName { get; set; }
    }
}

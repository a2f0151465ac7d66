namespace Ellavan.Vma.Common.Email.Sender
{
    using System;
    using System.Collections.Generic;
    using Ellavan.AuditCore;

    /// <summary>
    /// What one notification sends: the licence, metadata, summary and collector data, the
    /// changes, the summary lines and the recipients. Disposing it removes its working files.
    /// Written from its callers (EmailSender, EmailSenderArgsFactory; the providers implement it).
    /// </summary>
    internal interface IEmailSenderArgsProvider : IDisposable
    {
        bool SendChanges { get; }

        LicenseArgs License { get; }

        MetaDataArgs MetaData { get; }

        SummaryDataArgs SummaryData { get; }

        CollectorDataArgs CollectorData { get; }

        IEnumerable<IACNode> ChangesNodes { get; }

        IEnumerable<SummaryItem> Summaries { get; }

        IEnumerable<RecipientItem> Recipients { get; }
    }
}

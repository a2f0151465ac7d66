/*
 * Turns the values of an IEmailSenderArgsProvider into IACNode trees for the email client:
 * collector data, summary data with nested meta data and license info, the recipient list, a
 * changes summary, and the changes themselves split into chunks. Nodes are created with
 * ACNodeFactory and filled with SetAttribute and AddChild, with node and attribute names taken
 * from Strings resources. Each method reads the provider at the moment it is called, so the
 * provider's values must be set before EmailSender.Send runs.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    using System;
    using System.Collections.Generic;
    using Ellavan.AuditCore;

    internal class EmailSenderArgsFactory
    {
        private readonly IEmailSenderArgsProvider emailSenderArgsProvider;

        /// <summary>
        /// A null provider throws ArgumentNullException at construction, so the methods below read
        /// the provider without checking it.
        /// </summary>
        public EmailSenderArgsFactory(IEmailSenderArgsProvider emailSenderArgsProvider)
        {
            if(emailSenderArgsProvider == null)
            {
                throw new ArgumentNullException
                (
                    Strings.Utils_EmailSender_EmailSenderArgsProviderArgumentNullExceptionMessage
                );
            }

            this.emailSenderArgsProvider = emailSenderArgsProvider;
        }

        public IACNode GetCollectorDataNode()
        {
            var collectorData = ACNodeFactory.CreateNode
            (
                Strings.Utils_EmailClient_CollectorData
            );

            collectorData.SetAttribute
            (
                Strings.Utils_EmailClient_XSLTPackMode,
                this.emailSenderArgsProvider.CollectorData.XSLTPackMode
            );

            collectorData.SetAttribute
            (
                Strings.Utils_EmailClient_CollectorGUID,
                this.emailSenderArgsProvider.CollectorData.CollectorGuid
            );

            collectorData.SetAttribute
            (
                Strings.Utils_EmailClient_ManagedObjectGUID,
                this.emailSenderArgsProvider.CollectorData.ManagedObjectGUID
            );

            // The working directory attribute is written only for a non-null, non-empty path.
            // Otherwise the node has no such attribute at all.
            if(!string.IsNullOrEmpty(this.emailSenderArgsProvider.CollectorData.WorkingDirectory))
            {
                collectorData.SetAttribute
                (
                    Strings.Utils_EmailClient_WorkpackDirectory,
                    this.emailSenderArgsProvider.CollectorData.WorkingDirectory
                );
            }

            return collectorData;
        }

        /// <summary>
        /// Builds three levels: license info is attached to meta data, which is attached to summary
        /// data, so the returned node carries all of them.
        /// </summary>
        public IACNode GetSummaryDataNode()
        {
            var summaryData = ACNodeFactory.CreateNode
            (
                Strings.Utils_EmailClient_SummaryData
            );

            summaryData.SetAttribute
            (
                Strings.Utils_EmailClient_State,
                this.emailSenderArgsProvider.SummaryData.State
            );

            summaryData.SetAttribute
            (
                Strings.Utils_EmailClient_EmailSubject,
                this.emailSenderArgsProvider.SummaryData.EmailSubject
            );

            summaryData.SetAttribute
            (
                Strings.Common_EmailClient_AttachmentFileName,
                this.emailSenderArgsProvider.SummaryData.AttachmentFileName
            );

            summaryData.SetAttribute
            (
                Strings.Common_EmailClient_SendChangesInAttachment,
                this.emailSenderArgsProvider.SummaryData.SendChangesInAttachment
            );

            summaryData.SetAttribute
            (
                Strings.Common_EmailClient_CompressAttachment,
                this.emailSenderArgsProvider.SummaryData.CompressAttachment
            );

            summaryData.SetAttribute
            (
                Strings.Common_EmailClient_IsFirstCollection,
                this.emailSenderArgsProvider.SummaryData.IsFirstCollection
            );

            var metaData = ACNodeFactory.CreateNode
            (
                Strings.Utils_EmailClient_MetaData
            );

            metaData.SetAttribute
            (
                Strings.Utils_EmailClient_ComputerName,
                this.emailSenderArgsProvider.MetaData.ComputerName
            );

            metaData.SetAttribute
            (
                Strings.Utils_EmailClient_CollectorName,
                this.emailSenderArgsProvider.MetaData.CollectorName
            );

            metaData.SetAttribute
            (
                Strings.Utils_EmailClient_CollectorCode,
                this.emailSenderArgsProvider.MetaData.CollectorSiteCode
            );

            metaData.SetAttribute
            (
                Strings.Utils_EmailClient_DisplayWorkstation,
                this.emailSenderArgsProvider.MetaData.DisplayWorkstation
            );

            var licenseInfo = ACNodeFactory.CreateNode
            (
                Strings.Utils_EmailClient_LicenseInfo
            );

            licenseInfo.SetAttribute
            (
                Strings.Utils_EmailClient_DaysLeft,
                this.emailSenderArgsProvider.License.DaysLeft
            );

            licenseInfo.SetAttribute
            (
                Strings.Utils_EmailClient_LicenseType,
                this.emailSenderArgsProvider.License.LicenseType
            );

            licenseInfo.SetAttribute
            (
                Strings.Utils_EmailClient_IsOutOfCompliance,
                this.emailSenderArgsProvider.License.IsOutOfComliance
            );

            metaData.AddChild(licenseInfo);

            summaryData.AddChild(metaData);

            return summaryData;
        }

        /// <summary>
        /// An empty Recipients collection yields a recipients node with no children.
        /// </summary>
        public IACNode GetEmailsNode()
        {
            var recipients = ACNodeFactory.CreateNode
            (
                Strings.Common_EmailClient_Recipients
            );

            foreach(var recipient in this.emailSenderArgsProvider.Recipients)
            {
                // Each recipient node is named with a new GUID, so node names stay unique even
                // when two recipients share an address.
                var recipientNode = ACNodeFactory.CreateNode
                (
                    Guid.NewGuid()
                    .ToString()
                );

                recipientNode.SetAttribute
                (
                    Strings.Common_EmailClient_Address,
                    recipient.Address
                );

                // IsEnable is copied as an attribute, so disabled recipients stay in the list
                // rather than being filtered out here.
                recipientNode.SetAttribute
                (
                    Strings.Common_EmailClient_IsEnable,
                    recipient.IsEnable
                );

                recipients.AddChild(recipientNode);
            }

            return recipients;
        }

        /// <summary>
        /// Builds summaryList, then summaries, then one node per provider summary holding its count
        /// and change type. An empty Summaries collection yields the two wrapper nodes with no
        /// summary children.
        /// </summary>
        public IACNode GetChangesSummaryNode()
        {
            var summaryList = ACNodeFactory.CreateNode
            (
                Strings.Utils_EmailClient_SummaryList
            );

            var summaries = ACNodeFactory.CreateNode
            (
                Strings.Utils_EmailClient_Summaries
            );

            foreach(var summary in this.emailSenderArgsProvider.Summaries)
            {
                var summaryNode = ACNodeFactory.CreateNode
                (
                    null,
                    Strings.Utils_EmailClient_SummaryNode
                );

                summaryNode.SetAttribute
                (
                    Strings.Utils_EmailClient_ChangesCount,
                    summary.ChangesCount
                );

                summaryNode.SetAttribute
                (
                    Strings.Utils_EmailClient_ChangeType,
                    summary.ChangeType
                );

                summaries.AddChild(summaryNode);
            }

            summaryList.AddChild(summaries);

            return summaryList;
        }

        /// <summary>
        /// Lazily groups the provider's ChangesNodes into chunk nodes of at most maxItems children.
        /// A new chunk starts whenever the count before the increment is a multiple of maxItems,
        /// and the previous chunk is yielded at that point. The last partial chunk is yielded after
        /// the loop. For example, with maxItems 3 and 7 changes, counts 0, 3 and 6 start chunks,
        /// giving chunks of 3, 3 and 1. No changes yield nothing, and a maxItems of zero makes the
        /// modulo throw DivideByZeroException.
        /// </summary>
        public IEnumerable<IACNode> GetChangesNodes(uint maxItems)
        {
            var changes = (IACNode)null;
            var count = 0u;
            try
            {
                foreach(var change in this.emailSenderArgsProvider.ChangesNodes)
                {
                    if(count++ % maxItems == 0)
                    {
                        if(changes != null)
                        {
                            yield
                                return changes;
                        }

                        changes = ACNodeFactory.CreateNode
                        (
                            Strings.Utils_EmailClient_Changes
                        );
                    }

                    changes.AddChild(change);
                    // Each source change is disposed as soon as it has been added to its chunk.
                    change.Dispose();
                }

                if(changes != null)
                {
                    yield
                        return changes;
                }
            }
            finally
            {
                // Runs when the enumeration finishes, is abandoned or throws. It disposes the
                // chunk that changes still refers to, which is the last one created; earlier
                // chunks went to the caller and are not touched here.
                changes?.Dispose();
            }
        }
    }
}

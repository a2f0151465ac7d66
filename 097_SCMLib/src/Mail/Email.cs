/*
 * Collects change nodes into chunks, hands each full chunk to an email notification client, and on
 * Send adds a per-type count summary to the email header before asking the client to send. The
 * constructor builds a collector-identity node and an email-header node, registers them with the
 * client, and adds one recipient node. AddChangesData clones, filters and counts each incoming
 * node, and flushes the chunk to the client whenever it reaches the size limit the client reports.
 * Send flushes the rest, sends, turns the result into entries on EmailData.EmailErrorsOut, and
 * clears the chunk and the counters. The expected order is: construct, call AddChangesData any
 * number of times, call Send, then Dispose.
 */
using System;
using System.Collections.Generic;
using Ellavan.AuditCore;
using Ellavan.Common.AuditCore.ConfigurationServer;
using Ellavan.Interop;
using Ellavan.Interop.Interfaces;
using SCMLib.DatabaseManagement;
using SCMLib.Properties;
using SCMLib.ServerSessions;
using Ellavan.WSA;
using Ellavan.WSA.Common;

namespace SCMLib.Mail
{
    #region Fields

    public class Email : IDisposable
    {
        /// <summary>
        /// The default of 1000 only lasts until the constructor replaces it with the client's
        /// MaxChangesPerProcessingChunk.
        /// </summary>
        private uint _maxChangesPerProcessingChunk = 1000;
        private IEmailNotificationClient _emailNotificationClient;
        /// <summary>
        /// AddChangesData increments these counters and FillSummaryData writes them into the
        /// header's summary items.
        /// </summary>
        private SummaryData _summary = new SummaryData();
        /// <summary>
        /// This is the chunk currently being filled; SendAndNewData swaps in a fresh node after
        /// each flush, so never keep a reference to it.
        /// </summary>
        private IACNode _changes = CreateChangesNode();
        /// <summary>
        /// Built once in the constructor and passed with _emailNodeData to SetEmailSendingOptions,
        /// both there and again in Send; Dispose releases it.
        /// </summary>
        private IACNode _ellavanCollectorData;

        // this is email header
        private IACNode _emailNodeData;

        /// <summary>
        /// Supplies the recipient addresses, host name and collection flags, and receives errors
        /// through EmailErrorsOut.
        /// </summary>
        private EmailData _emailData;

        #endregion

        #region Constructor

        public Email(EmailData emailData)
        {
            // This must run first, because every later step reads the EmailData property.
            SetEmailData(emailData);
            _emailNotificationClient = ComponentsFactory.GetInstance<IEmailNotificationClient>("Ellavan Common.EmailNotification.EmailNotificationExtendedClient");
            // The limit is read before any change is added, so the first chunk already uses the
            // client's value.
            _maxChangesPerProcessingChunk = _emailNotificationClient.MaxChangesPerProcessingChunk();

            _ellavanCollectorData = CreateCollectorDataNode(EmailData.PackType, EmailData.MoGuid, EmailData.WorkingDir);
            _emailNodeData = CreateEmailToSendDataNode(emailData);

            // Options are set here before recipients are added; Send sets them again once the
            // summary counts are in the header node.
            _emailNotificationClient.SetEmailSendingOptions(_ellavanCollectorData, _emailNodeData);

            // A single recipient node carries one child per address; an empty address list gives a
            // node with no children.
            _emailNotificationClient.AddEmails(CreateEmailNode(EmailData.EmailAddress));
        }

        #endregion

        #region Properties

        private EmailData EmailData
        {
            get { return _emailData; }
        }

        #endregion

        #region Methods

        private void SetEmailData(EmailData emailData)
        {
            _emailData = emailData;
        }

        public void AddChangesData(IEnumerable<IACNode> changesNodes)
        {
            foreach (var rawItem in changesNodes)
            {
                // The limit is checked before the item is added, so a chunk never holds more than
                // the limit. With a limit of 1000, the 1001st item first flushes the 1000 already
                // held, and then it becomes the first child of the new chunk. The check runs even
                // for items that are later omitted.
                if (_changes.GetChildCount() >= _maxChangesPerProcessingChunk)
                    SendAndNewData();

                //    Since node is referenced to node created later on by the entire system 
                //    we need to clone it and dispose it after processing is done
                IACNode item = (IACNode) rawItem.Clone();

                // Omitted items are neither added nor counted. IsNodeOmitted may also strip
                // archive-only grandchildren, so it is given the clone and not the caller's node.
                if (!IsNodeOmitted(item))
                {
                    _changes.AddChild(item);

                    // A state outside these six values is still added to the chunk but is not
                    // counted in the summary.
                    switch ((ChangeType) item.GetAttributeInt32("state"))
                    {
                        case ChangeType.Added:
                            _summary.summaryAdded++;
                            break;
                        case ChangeType.Modify:
                            _summary.summaryModify++;
                            break;
                        case ChangeType.Remove:
                            _summary.summaryRemove++;
                            break;
                        case ChangeType.ModifyFailed:
                            _summary.summaryModifyFailed++;
                            break;
                        case ChangeType.Renamed:
                            _summary.summaryRenamed++;
                            break;
                        case ChangeType.Moved:
                            _summary.summaryMoved++;
                            break;
                    }
                }

                item.Dispose();
            }
        }

        /// <summary> 
        /// Sends all accumulated changes.
        /// </summary>
        public void Send(ICancellationToken ict)
        {
            // On cancellation nothing is flushed, and the accumulated chunk and counters stay as
            // they are.
            if (ict != null && ict.IsCancellationRequested)
            {
                Tracer.TraceInfo("Sending suspended. Operation was cancelled by user");
                return;
            }

            // The summary must be filled before the options are re-applied, so the client receives
            // a header that already has the counts. Each run appends six new items.
            FillSummaryData(_emailNodeData);

            _emailNotificationClient.SetEmailSendingOptions(_ellavanCollectorData, _emailNodeData);

            // This flushes the last partial chunk; an empty chunk is not handed to the client.
            if (_changes.GetChildCount() > 0)
                SendAndNewData();

            // A cancellation noticed here comes after the remaining changes were already passed to
            // the client, but the email is still not sent.
            if (ict != null && ict.IsCancellationRequested)
            {
                Tracer.TraceInfo("Sending suspended. Operation was cancelled by user");
                return;
            }

            IACNode sendingResult = null;
            // The client reports the outcome as a node whose "result" attribute CheckEmailSending
            // interprets.
            _emailNotificationClient.Send(out sendingResult);

            //check sending result
            CheckEmailSending(sendingResult,EmailData.EmailAddress);

            if (sendingResult != null)
                sendingResult.Dispose();

            // This clears the chunk and counters so the object can collect for another send.
            ResetDataForCollector();
        }

        #region Private methods

        /// <summary>
        /// The chunk is handed to the client before its children are disposed and cleared, and only
        /// then is a fresh root created. Reversing the order would pass the client an empty node.
        /// </summary>
        private void SendAndNewData()
        {
            _emailNotificationClient.AddChanges(_changes);
            UnloadEntireChangesData(_changes);
            _changes = CreateChangesNode();
        }

        /// <summary>
        /// This is static because the field initializer of _changes calls it. Both the node name
        /// and the type are ChangesNodeType.
        /// </summary>
        private static IACNode CreateChangesNode()
        {
            // by reason of structure that we have to copy in original Changes node from node that node type must be as expected
            IACNode changes = ACNodeFactory.CreateNode(EmailResources.ChangesNodeType);
            changes.SetType(EmailResources.ChangesNodeType);
            return changes;
        }

        /// <summary>
        /// A null root is ignored. Otherwise each child is disposed and the dictionary is emptied,
        /// so the root stays usable with no children.
        /// </summary>
        private static void UnloadEntireChangesData(IACNode chnagesRoot)
        {
            if (chnagesRoot != null)
            {
                foreach (IACNode children in chnagesRoot.ChildrenDict.Values)
                {
                    children.Dispose();
                }
                chnagesRoot.ChildrenDict.Clear();
            }
        }

        /// <summary>
        /// Only the Added, Modify, Remove and ModifyFailed counters are set back to zero here.
        /// </summary>
        private void ResetDataForCollector()
        {
            UnloadEntireChangesData(_changes);
            _summary.summaryModifyFailed =
                _summary.summaryModify =
                _summary.summaryAdded =
                _summary.summaryRemove = 0;
        }

        /// <summary>
        /// Function fill summary node of email to send.
        /// </summary>
        private void FillSummaryData(IACNode changes)
        {
            IACNode summaryItem;
            // This relies on the Summary/Items structure that CreateEmailToSendDataNode builds
            // under the header node.
            IACNode summaryItems = changes.GetChildByName(EmailResources.SummaryNodeType).GetChildByName(EmailResources.ItemsNodeType);
            Guid guid;
            // Each item is named with a new GUID, so the six items, and items from later calls,
            // never share a name. Each item is disposed right after AddChild, the same pattern
            // used for child nodes elsewhere in this class.
            guid = Guid.NewGuid();
            summaryItem = ACNodeFactory.CreateNode(guid.ToString());

            summaryItem.SetType(EmailResources.ItemNodeType);
            summaryItem.SetAttribute(EmailResources.ChangeTypeAttr, EmailResources.Added);
            summaryItem.SetAttribute(EmailResources.CountAttr, _summary.summaryAdded);
            summaryItems.AddChild(summaryItem);
            summaryItem.Dispose();

            guid = Guid.NewGuid();
            summaryItem = ACNodeFactory.CreateNode(guid.ToString());
            summaryItem.SetType(EmailResources.ItemNodeType);
            summaryItem.SetAttribute(EmailResources.ChangeTypeAttr, EmailResources.Modified);
            summaryItem.SetAttribute(EmailResources.CountAttr, _summary.summaryModify);
            summaryItems.AddChild(summaryItem);
            summaryItem.Dispose();

            guid = Guid.NewGuid();
            summaryItem = ACNodeFactory.CreateNode(guid.ToString());
            summaryItem.SetType(EmailResources.ItemNodeType);
            summaryItem.SetAttribute(EmailResources.ChangeTypeAttr, EmailResources.Removed);
            summaryItem.SetAttribute(EmailResources.CountAttr, _summary.summaryRemove);
            summaryItems.AddChild(summaryItem);
            summaryItem.Dispose();

            guid = Guid.NewGuid();
            summaryItem = ACNodeFactory.CreateNode(guid.ToString());
            summaryItem.SetType(EmailResources.ItemNodeType);
            summaryItem.SetAttribute(EmailResources.ChangeTypeAttr, EmailResources.FailedModified);
            summaryItem.SetAttribute(EmailResources.CountAttr, _summary.summaryModifyFailed);
            summaryItems.AddChild(summaryItem);
            summaryItem.Dispose();

            guid = Guid.NewGuid();
            summaryItem = ACNodeFactory.CreateNode(guid.ToString());
            summaryItem.SetType(EmailResources.ItemNodeType);
            summaryItem.SetAttribute(EmailResources.ChangeTypeAttr, EmailResources.Renamed);
            summaryItem.SetAttribute(EmailResources.CountAttr, _summary.summaryRenamed);
            summaryItems.AddChild(summaryItem);
            summaryItem.Dispose();

            guid = Guid.NewGuid();
            summaryItem = ACNodeFactory.CreateNode(guid.ToString());
            summaryItem.SetType(EmailResources.ItemNodeType);
            summaryItem.SetAttribute(EmailResources.ChangeTypeAttr, EmailResources.Moved);
            summaryItem.SetAttribute(EmailResources.CountAttr, _summary.summaryMoved);
            summaryItems.AddChild(summaryItem);
            summaryItem.Dispose();
        }

        private IACNode CreateEmailNode(IEnumerable<string> emailAddresses)
        {
            IACNode mailElement;
            // The root node takes EmailNodeType as both its type and its name. Each address
            // becomes a GUID-named child flagged ToBeSent.
            IACNode email = ACNodeFactory.CreateNode();
            email.SetType(EmailResources.EmailNodeType);
            email.SetName(EmailResources.EmailNodeType);
            foreach (string emailAddress in emailAddresses)
            {
                mailElement = ACNodeFactory.CreateNode(Guid.NewGuid().ToString());
                mailElement.SetAttribute("ToBeSent", true);
                mailElement.SetAttribute("Email", emailAddress);
                email.AddChild(mailElement);
            }

            return email;
        }

        private IACNode CreateEmailToSendDataNode(EmailData data)
        {
            // The header holds a Metadata child with collector, site, host and license details,
            // subject and attachment settings, flags copied from EmailData, and an empty
            // Summary/Items subtree for FillSummaryData to fill.
            IACNode emailToSend = ACNodeFactory.CreateNode();
            emailToSend.SetType(EmailResources.SummaryData);
            emailToSend.SetName(EmailResources.SummaryData);

            //Add License data integrated in email to send
            IACNode metadata = ACNodeFactory.CreateNode();
            metadata.SetName( EmailResources.Metadata);
            metadata.SetAttribute(EmailResources.CollectorNameAttr, Resources.AuditedSystemName);
            // The site code is fixed at "1" and DisplayWorkstation is fixed at false for every
            // email this class builds.
            metadata.SetAttribute(EmailResources.CollectorSiteCodeAttr, "1");
            metadata.SetAttribute(EmailResources.DisplayWorkstationAttr, false);
            metadata.SetAttribute(EmailResources.ComputerAttr, data.HostName);

            IACNode licenseData = ACNodeFactory.CreateNode();
            licenseData.SetType(EmailResources.LicenseAttr);
            licenseData.SetName(EmailResources.LicenseAttr);
            licenseData.SetAttribute(EmailResources.LicenseTypeAttr, LicenseHelper.GetLicenseType());
            licenseData.SetAttribute(EmailResources.DaysLeftAttr, LicenseHelper.DaysLeft());
            licenseData.SetAttribute(EmailResources.IsOutOfComplianceAttr, LicenseHelper.IsOutOfCompliance());
            metadata.AddChild(licenseData);
            emailToSend.AddChild(metadata);
            metadata.Dispose();
            //End Add

            // Subject and attachment file name properties
            emailToSend.SetAttribute(EmailResources.EmailSubjectAttr, EmailResources.EmailSubjectText);
            emailToSend.SetAttribute(EmailResources.AttachmentFileNameAttr, EmailResources.AttachmentFileNameText);

            emailToSend.SetAttribute(EmailResources.ContainsChangesInAttachmentAttr, data.IsAttachment);
            emailToSend.SetAttribute(EmailResources.CompressAttachmentAttr, data.CompressAttachment);
            emailToSend.SetAttribute(EmailResources.IsFirstCollectionAttr, data.IsFirstCollection);
            // The collection state is stored as the enum member's name, through ToString.
            emailToSend.SetAttribute(EmailResources.StateAttr, data.DataCollectionState.ToString());

            IACNode summary = ACNodeFactory.CreateNode(EmailResources.SummaryNodeType);
            summary.SetType(EmailResources.SummaryNodeType);
            IACNode items = ACNodeFactory.CreateNode(EmailResources.ItemsNodeType);
            items.SetType(EmailResources.ItemsNodeType);
            summary.AddChild(items);
            emailToSend.AddChild(summary);

            items.Dispose();
            summary.Dispose();

            return emailToSend;
        }

        /// <summary>
        /// This node identifies the audited system, the XSLT pack name and the managed object. A
        /// working directory is written only when it is non-empty.
        /// </summary>
        private IACNode CreateCollectorDataNode(XSLTPackType xsltpack, string moGuid, string workingDir)
        {
            IACNode collectorData = ACNodeFactory.CreateNode();
            collectorData.SetType(EmailResources.CollectorDataNode);
            collectorData.SetName(EmailResources.CollectorDataNode);
            collectorData.SetAttribute(EmailResources.CollectorGUIDAttr, Resources.AuditedSystemGuid);
            collectorData.SetAttribute(EmailResources.XSLTPackAttr, xsltpack.ToString());
            collectorData.SetAttribute(EmailResources.ManagedObjectGUIDAttr, moGuid);
            if (!string.IsNullOrEmpty(workingDir))
                collectorData.SetAttribute(EmailResources.WorkingDirectoryAttr, workingDir);
            return collectorData;
        }

        private bool CheckEmailSending(IACNode node, IList<string> emailaddresses)
        {
            bool done = true;
            // A missing "result" reads as an empty string. That value and any other unrecognized
            // value match no branch, add no error, and return true.
            string address = node.GetAttributeString("result",string.Empty);

            if (address == "failed")
            {
                Tracer.TraceFormatInfo("result failed from EN");
                foreach (var emailaddress in emailaddresses)
                {
                    // In the "failed" case every configured address gets its own Error-severity
                    // entry built from ErrorEmailBusy.
                    EmailData.EmailErrorsOut.Add(new Error(SeverityLevel.Error, EmailData.HostName, string.Format(EmailResources.ErrorEmailBusy, emailaddress)));
                }
                done = false;
            }
            else if (address == "EmailNotificationSendSuccess")
            {
                Tracer.TraceFormatInfo("result EmailNotificationSendSuccess");
                done = true;
            }
            else if (address == "failedsending")
            {

                // For "failedsending", the FailedResults child holds one attribute per recipient;
                // any value other than SucceededSentResult (compared case-insensitively) becomes a
                // Warning.
                var failedsent = node.GetChildByName("FailedResults");

                // The null-conditional call lets tracing run even when FailedResults is missing.
                Tracer.TraceFormatInfo("result failedsent {0} {1}",Environment.NewLine, failedsent?.ToStringPresentation(true));

                if (failedsent != null && failedsent.AttributesDict.Count > 0)
                {
                    foreach (var failed in failedsent.AttributesDict)
                    {
                        if (!failed.Value.GetString().Equals(EmailResources.SucceededSentResult, StringComparison.OrdinalIgnoreCase))
                            EmailData.EmailErrorsOut.Add(new Error(SeverityLevel.Warning, EmailData.HostName, EmailResources.ErrorSendEmail + failed.Key + " " + failed.Value.GetString()));
                    }
                }
                else
                {
                    // LastError is read as Int64 and masked to its low 32 bits before being cast
                    // to Int32 for Hrx. For example, a stored -2147467259 masks to 0x80004005
                    // (2147500037), and the unchecked cast turns it back into -2147467259. The
                    // resulting message is then attached to a Warning for every address.
                    var hr = node.GetAttributeInt64("LastError", 0) & 0xffffffff;
                    var ex = new Ellavan.AuditCore.Hrx((Int32)hr);
                    var mess = ex.Message;

                    foreach (var emailaddress in emailaddresses)
                    {
                        EmailData.EmailErrorsOut.Add(new Error(SeverityLevel.Warning, EmailData.HostName, EmailResources.ErrorSendEmail + emailaddress + " " + mess));
                    }
                }
            }
            return done;
        }
        #endregion

        #region IDisposable
        /// <summary>
        /// This disposes the current chunk's children and then the chunk itself, clears and
        /// disposes the client, and finally releases the collector and header nodes that the
        /// constructor built.
        /// </summary>
        public void Dispose()
        {
            if (_changes != null)
            {
                foreach (IACNode item in _changes.ChildrenDict.Values)
                    item.Dispose();
                _changes.Dispose();
            }
            _emailNotificationClient.Clear();
            _emailNotificationClient?.Dispose();

            _ellavanCollectorData?.Dispose();
            _emailNodeData?.Dispose();
        }
        #endregion

        /// <summary>
        /// A null node, or one that carries the IsArchiveOnly attribute, counts as omitted.
        /// </summary>
        public static bool IsNodeOmitted(IACNode node)
        {
            if (node == null)
                return true;

            if (node.CheckAttribute(EmailResources.IsArchiveOnlyAttr) != null)
                return true;

            // For each direct child named "changes", the archive-only children are removed in
            // place. This changes the node passed in, and the method still returns false.
            foreach (var childNode in node.ChildrenDict)
            {
                if (childNode.Value.Name != "changes")
                    continue;

                foreach (var rawChildNode in childNode.Value.ChildrenDict)
                {
                    if (rawChildNode.Value.CheckAttribute(EmailResources.IsArchiveOnlyAttr) != null)
                        childNode.Value.RemoveChild(rawChildNode.Value);
                }

            }
            return false;
        }
    }
    #endregion
}

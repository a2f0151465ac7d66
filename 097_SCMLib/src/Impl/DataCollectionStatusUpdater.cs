/*
 * Builds data-collection status messages, each made of an overall state plus per-item states, and
 * hands them to a StatusWriter under the node chosen by StatusNodeName. Write failures from
 * SetCollectionState are traced rather than thrown. It also reads a stop event whose handle value
 * is passed in through a process environment variable.
 */
namespace SCMLib.Impl;

using SCMLib.ConfServer.DataCollection;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using DataCollectionStatus = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State;

public class DataCollectionStatusUpdater
{
    /// <summary>
    /// Used to prevent the messages to be written to the collection status file simultaneously from different threads.
    /// </summary>
    private readonly StatusWriter sw;

    public DataCollectionStatusUpdater(Ellavan.AuditCore.IConfigServer csConn)
    {
        sw = new StatusWriter(csConn);
    }

    internal DataCollectionStatusUpdater(StatusWriter sw)
    {
        this.sw = sw;
    }

    public void SetCollectionState(
        string mpId,
        DataCollectionStatus value,
        IDictionary<string, DataCollectionStatus> itemStatusList,
        StatusNodeName nodeName)
    {
        // MessageContext starts with RunInProgress, which the requested state then replaces. Each
        // dictionary entry adds one item status. A null dictionary throws here, before the catch
        // in WriteMessage is reached.
        var msgContext = new MessageContext(mpId, nodeName);
        msgContext.Message.State = value;
        foreach (var item in itemStatusList)
        {
            msgContext.Message.ItemStatuses.Add(
                new DataCollectionStatusType.DataCollectionItemStatusType
                {
                    ItemId = item.Key,
                    State = item.Value
                });
        }

        WriteMessage(msgContext, false);
    }

    #region Private methods

    /// <summary>
    /// With throwOnException false, the error is traced together with the MpId and swallowed.
    /// Callers of SetCollectionState therefore cannot tell that the status was not written.
    /// </summary>
    private void WriteMessage(MessageContext msgContext, bool throwOnException)
    {
        try
        {
            WriteMessage(msgContext);
        }
        catch (Exception exception)
        {
            if (throwOnException)
            {
                throw;
            }

            Tracer.TraceFormatInfo("Error occured while writing collection status file. Collection status: {0}. Error: {1}", msgContext.MpId, exception);
        }
    }

    [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity",
      Justification = "This method has a high priority and is going to be fixed while migrating it to DataCollectionStatusWriter.")]
    private void WriteMessage(MessageContext msgContext)
    {
        // Locking the shared writer serializes updates coming from different threads. The
        // timestamp is set inside the lock, just before the writer is called.
        lock (sw)
        {
            msgContext.Message.StatusDateTime = DateTime.Now;

            // The enum value picks the node name string handed to the writer. A NodeName matching
            // neither case writes nothing and raises no error.
            switch (msgContext.NodeName)
            {
                case StatusNodeName.WindowsServerAuditStatus:
                    sw.UpdateStatus(
                        msgContext.MpId,
                        @"WindowsServerAuditStatus",
                        msgContext.Message);
                    break;

                case StatusNodeName.WindowsServerAudit:
                    sw.UpdateStatus(
                        msgContext.MpId,
                        @"WindowsServerAudit",
                        msgContext.Message);
                    break;
            } // switch item type
        } // lock

    } // WriteMessage

    #endregion Private methods

    #region Public static methods
    public static ManualResetEvent ReadStopEvent()
    {
        // The variable holds a numeric handle value. When it is absent there is no stop event, and
        // null is returned.
        string handle = Environment.GetEnvironmentVariable(DataAnalyzerCommon.StopEventVariableName, EnvironmentVariableTarget.Process);
        if (handle == null)
        {
            return null;
        }

        // Text that does not parse as a long, such as "abc", throws with the text itself as the
        // exception message.
        if (!long.TryParse(handle, out long val))
        {
            throw new InvalidOperationException(handle);
        }

        ManualResetEvent mre = null;
        try
        {
            // The handle is wrapped with ownsHandle false, so closing the returned event does not
            // close the underlying handle. For example, "1234" yields a wait handle over handle
            // value 1234.
            mre = new ManualResetEvent(false)
            {
                SafeWaitHandle = new Microsoft.Win32.SafeHandles.SafeWaitHandle(new IntPtr(val), false)
            };
            return mre;
        }
        catch (Exception)
        {
            if (mre != null)
            {
                mre.Close();
            }

            throw;
        }
    }
    #endregion Public static methods

    private sealed class MessageContext
    {
        private readonly SCMLib.ConfServer.DataCollection.DataCollectionStatusType status;
        private readonly StatusNodeName nodeName;
        private readonly string mpId;

        public MessageContext(
            string mpId,
            StatusNodeName nodeName)
        {
            this.status = new ConfServer.DataCollection.DataCollectionStatusType();
            Message.State = EllaVan.ChangeReporterConfigurator.DataCollectionStatus.State.RunInProgress;
            this.nodeName = nodeName;
            this.mpId = mpId;
        }

        public ConfServer.DataCollection.DataCollectionStatusType Message
        {
            get => status;
        }

        public StatusNodeName NodeName
        {
            get => nodeName;
        }

        public string MpId
        {
            get => mpId;
        }
    }
}   // DataCollectionStatusUpdater

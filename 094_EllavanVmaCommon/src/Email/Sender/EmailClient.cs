/*
 * Wraps an email notification component that is created through ComponentsFactory on first use,
 * and forwards every interface call to it. Each call checks the cancellation token first and the
 * disposed flag second, so a cancelled token raises OperationCanceledException even on a disposed
 * wrapper. Dispose clears the component, disposes it if it implements IDisposable, and marks the
 * wrapper disposed, after which calls throw ObjectDisposedException.
 */
namespace Ellavan.Vma.Common.Email.Sender
{
    using System;
    using System.Threading;
    using Ellavan.Interop;
    using Ellavan.Interop.Interfaces;

    internal sealed class EmailClient : IEmailNotificationClient, IDisposable
    {
        /// <summary>
        /// Checked at the start of every forwarded call, so cancellation takes effect only between
        /// calls and never during one.
        /// </summary>
        private readonly CancellationToken cancellationToken;
        private bool disposed;
        /// <summary>
        /// Null until the first forwarded call, and stays null if the wrapper is disposed without
        /// ever being used.
        /// </summary>
        private IEmailNotificationClient emailClient;

        public EmailClient(CancellationToken cancellationToken)
        {
            this.cancellationToken = cancellationToken;
        }

        #region IEmailNotificationClient

        /// <summary>
        /// EmailSender passes this value to EmailSenderArgsFactory.GetChangesNodes as the chunk
        /// size.
        /// </summary>
        public uint MaxChangesPerProcessingChunk()
        {
            return this.GetClient().MaxChangesPerProcessingChunk();
        }

        public void SetEmailSendingOptions(Ellavan.AuditCore.IACNode collectorData, Ellavan.AuditCore.IACNode summaryData)
        {
            this.GetClient()
                .SetEmailSendingOptions(collectorData, summaryData);
        }

        public void ReadEmailsFromConfigServer()
        {
            this.GetClient()
                .ReadEmailsFromConfigServer();
        }

        public void AddEmails(Ellavan.AuditCore.IACNode email)
        {
            this.GetClient()
                .AddEmails(email);
        }

        public void AddChanges(Ellavan.AuditCore.IACNode changes)
        {
            this.GetClient()
                .AddChanges(changes);
        }

        public void Send(out Ellavan.AuditCore.IACNode result)
        {
            this.GetClient()
                .Send(out result);
        }

        public void SendAsync(out Ellavan.AuditCore.IACNode result)
        {
            this.GetClient()
                .SendAsync(out result);
        }

        public void Clear()
        {
            this.GetClient()
                .Clear();
        }
        #endregion

        #region IDisposable

        /// <summary>
        /// Repeat calls return at once. Clear runs before Dispose so that queued emails and changes
        /// are dropped first. If the component was never created, both steps are skipped.
        /// </summary>
        public void Dispose()
        {
            if(this.disposed)
            {
                return;
            }

            this.emailClient?.Clear();

            (this.emailClient as IDisposable)?.Dispose();

            this.disposed = true;
        }
        #endregion

        /// <summary>
        /// Creates the component on the first call and returns that same instance on every later
        /// call.
        /// </summary>
        private IEmailNotificationClient GetClient()
        {
            this.cancellationToken.ThrowIfCancellationRequested();
            if(this.disposed)
            {
                throw new ObjectDisposedException(Strings.Utils_EmailClient_ObjectDisposeExceptionMessage);
            }

            if(this.emailClient == null)
            {
                this.emailClient = ComponentsFactory.GetInstance<IEmailNotificationClient>
                (
                    Strings.Utils_EmailClient_EmailNotificationClientComponentName
                );
            }

            return this.emailClient;
        }
    }
}

/*
 * Base notifier. Each Send asks the subclass for a new args provider and passes it with the stored
 * cancellation token to an EmailSender. The provider is disposed afterwards even if sending
 * throws, which removes its working directory.
 */
using System.Threading;
using Ellavan.Vma.Common.Email.Sender;

namespace Ellavan.Vma.Common.EmailNotifier
{
    public abstract class CommonEmailNotifier
    {
        private readonly CancellationToken _token;

        internal abstract IEmailSenderArgsProvider GetArgsProvider();

        internal CommonEmailNotifier(CancellationToken token)
        {
            _token = token;
        }

        public SendEmailResult Send()
        {
            using (IEmailSenderArgsProvider args = GetArgsProvider())
            {
                var emailSender = new EmailSender(args, _token);
                return emailSender.Send();
            }
        }
    }
}

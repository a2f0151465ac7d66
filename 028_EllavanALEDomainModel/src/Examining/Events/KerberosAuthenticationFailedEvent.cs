using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.DomainModel.Examining.Events
{
    /// <summary>
    /// Событие, описывающее неудачную проверку подлинности билета Kerberos на журнале контроллера домена.
    /// </summary>
    public class KerberosAuthenticationFailedEvent : AccountEvent
    {
        /// <summary>
        /// Идентификатор события.
        /// </summary>
        public const int EventId = 4771;

        /// <summary>
        /// The SID is stored exactly as given, with no check on its format.
        /// </summary>
        private readonly string _userSid;
        private readonly KerberosErrorCode _failureCode;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public KerberosAuthenticationFailedEvent(Computer sourceComputer, string userSid, EventLogItem eventItem, KerberosErrorCode failureCode) : base(sourceComputer, eventItem)
        {
            // Only events with ID 4771 are accepted, so each event class matches exactly one log
            // event ID.
            if (Id != EventId)
            {
                throw new System.ArgumentException("Wrong event ID.");
            }

            // The failure code is stored but is not used in Description, which shows only the
            // event time.
            _failureCode = failureCode;
            _userSid = userSid;
        }

        /// <summary>
        /// SID пользователя.
        /// </summary>
        public string UserSid => _userSid;

        /// <summary>
        /// Код ошибки.
        /// </summary>
        public KerberosErrorCode FailureCode => _failureCode;

        /// <summary>
        /// Возвращает текстовое описание события.
        /// </summary>
        public override string Description => EventMessages.GetKerberosFormat().AsFormat(EventTime.ToAleFormat());
    }
}

using Ellavan.ALE.DomainModel.Network;

namespace Ellavan.ALE.DomainModel.Examining.Events
{
    /// <summary>
    /// Событие, описывающее проверки учетных данных NTLM.
    /// </summary>
    public class NTLMValidationCredentialsEvent : AccountEvent
    {
        /// <summary>
        /// Идентификатор события.
        /// </summary>
        public const int EventId = 4776;

        private readonly CommonErrorCode _errorCode;

        /// <summary>
        /// Конструктор по умолчанию.
        /// </summary>
        public NTLMValidationCredentialsEvent(Computer sourceComputer, EventLogItem eventItem, CommonErrorCode errorCode) : base(sourceComputer, eventItem)
        {
            // Only events with ID 4776 are accepted.
            if (Id != EventId)
            {
                throw new System.ArgumentException("Wrong event ID.");
            }

            // The error code is looked up in the same status dictionary that failed logon events
            // use.
            _errorCode = errorCode;
        }

        /// <summary>
        /// A code that is not in that dictionary makes Description an empty string.
        /// </summary>
        public CommonErrorCode ErrorCode => _errorCode;

        /// <summary>
        /// Возвращает текст описания события.
        /// </summary>
        public override string Description =>
            FailedLogonEvent.GetStatusMessage(ErrorCode);
    }
}

/*
 * Wraps a failed-logon log record (event 4625) with the user's domain name, process path, logon
 * type, status and sub-status codes, and builds a readable description from them. The static table
 * maps ten error codes to resource texts. It is filled once, when the class is first used, so
 * later changes to EventMessages' resource culture do not reach it. Description prefers the
 * sub-status text, falls back to the status text, and formats the result together with the event
 * time. NTLMValidationCredentialsEvent reuses GetStatusMessage for its own description.
 */
using System.Collections.Generic;
using Ellavan.ALE.DomainModel.Network;
using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.DomainModel.Examining.Events
{
    /// <summary>
    /// Событие, описывающее неудачный логон пользователя.
    /// </summary>
    public sealed class FailedLogonEvent : AccountEvent
    {
        /// <summary>
        /// Идентификатор события.
        /// </summary>
        public const int EventId = 4625;

        /// <summary>
        /// Код ошибки.
        /// </summary>
        public const CommonErrorCode CommonStatusCode = CommonErrorCode.UserPasswordIsWrong;

        /// <summary>
        /// Словарь, содержащий расшифровку кодов субстатусов завершения неудачной попытки логона.
        /// </summary>
        public static readonly Dictionary<CommonErrorCode, string> FailedLogonStatuses =
            new Dictionary<CommonErrorCode, string>
            {
                { CommonErrorCode.UsernameMisspelledOrNotExist, EventMessages.GetUsernameMisspelledMessage() },
                { CommonErrorCode.UserPasswordIsWrong, EventMessages.GetPasswordIncorrectMessage() },
                { CommonErrorCode.AuthenticationInfoIncorrect, EventMessages.GetAuthenticationInfoIncorrectMessage() },
                { CommonErrorCode.UserCurrentlyLockedOut, EventMessages.GetAccountLockedOutMessage() },
                { CommonErrorCode.UserAccountCurrentlyDisabled, EventMessages.GetAccountDisabledMessage() },
                { CommonErrorCode.LogonUserToOutsideAuthorizedHours, EventMessages.GetOutsideAuthorizedHoursMessage() },
                { CommonErrorCode.LogonUserFromUnauthorizedWorkstation, EventMessages.GetUnauthorizedWorkstationMessage() },
                { CommonErrorCode.UserAccountHasExpired, EventMessages.GetAccountExpiredMessage() },
                { CommonErrorCode.UserPasswordHasExpired, EventMessages.GetPasswordExpiredMessage() },
                { CommonErrorCode.UserRequiredChangePasswordNextLogon, EventMessages.GetChangePasswordNextLogonMessage() }
            };

        /// <summary>
        /// Unlike the readonly fields below, the user domain name can still be changed through the
        /// public UserDomainName setter after construction.
        /// </summary>
        private string _userDomainName;
        private readonly LogonType _logonType;
        private readonly string _processPath;
        private readonly CommonErrorCode _statusCode;
        private readonly CommonErrorCode _subStatusCode;

        /// <summary>
        /// Id comes from eventItem through the base constructor, so the check runs after the base
        /// has stored the item. Any item whose Id is not 4625 makes the constructor throw
        /// ArgumentException.
        /// </summary>
        public FailedLogonEvent(Computer sourceComputer, EventLogItem eventItem, string userDomainName, string processPath, CommonErrorCode status, CommonErrorCode subStatus, LogonType logonType) : base(sourceComputer, eventItem)
        {
            if (Id != EventId)
            {
                throw new System.ArgumentException("Wrong event ID.");
            }

            UserDomainName = userDomainName;
            _processPath = processPath;
            _statusCode = status;
            _subStatusCode = subStatus;
            _logonType = logonType;
        }

        /// <summary>
        /// Доменное имя пользователя, чей аккаунт запустил неудачный процесс аутентификации.
        /// </summary>
        public string UserDomainName
        {
            get => _userDomainName;
            set => _userDomainName = value;
        }

        public LogonType LogonType => _logonType;

        /// <summary>
        /// Имя исполняемого файла, инициировавшего неудачную попытку логона.
        /// </summary>
        public string ProcessPath => _processPath;

        /// <summary>
        /// Возвращает текстовое описание события.
        /// </summary>
        public override string Description
        {
            // Built again on every read. The FailedLogonDescription resource pattern is filled
            // with the chosen failure text and the event time from ToAleFormat.
            get =>
                EventMessages.GetFailedLogonFormat()
                    .AsFormat(SubStatusDescription, EventTime.ToAleFormat());
        }

        /// <summary>
        /// Код ошибки.
        /// </summary>
        public CommonErrorCode StatusCode => _statusCode;

        /// <summary>
        /// Код субошибки.
        /// </summary>
        public CommonErrorCode SubStatusCode => _subStatusCode;

        internal static string GetStatusMessage(CommonErrorCode code)
        {
            // A code that is not in the table returns an empty string instead of throwing, which
            // lets callers test for a miss with IsNullOrEmpty.
            return FailedLogonStatuses.TryGetValue(code, out var description) ? description : string.Empty;
        }

        private string SubStatusDescription
        {
            get
            {
                var failure = GetStatusMessage(SubStatusCode);
                // If the sub-status is UserAccountCurrentlyDisabled, its disabled-account text is
                // used. If the sub-status is not in the table and the status is
                // UserPasswordIsWrong, the password-incorrect text is used. If neither code is
                // found, the result is empty, and that empty text is what goes into Description. A
                // resource that returns an empty string also triggers the fallback.
                return string.IsNullOrEmpty(failure) ? GetStatusMessage(StatusCode) : failure;
            }
        }
    }
}

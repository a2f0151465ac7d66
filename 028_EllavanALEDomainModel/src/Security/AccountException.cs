using System;
using Ellavan.ALE.Infrastructure.API;

namespace Ellavan.ALE.DomainModel.Security
{
    /// <summary>
    /// The account exists in a state that stops the examination, or does not exist.
    /// </summary>
    [Serializable]
    public class AccountException : AleException
    {
        private readonly AccountError _errorCode;

        public AccountException(AccountError errorCode)
            : base(GetMessage(errorCode))
        {
            _errorCode = errorCode;
        }

        public AccountError ErrorCode => _errorCode;

        private static string GetMessage(AccountError errorCode)
        {
            switch (errorCode)
            {
                case AccountError.UserNotFound:
                    return "The account does not exist.";
                case AccountError.LockedOut:
                    return "The account is locked out.";
                case AccountError.Disabled:
                    return "The account is disabled.";
                case AccountError.Expired:
                    return "The account has expired.";
                case AccountError.PasswordIsNotValid:
                    return "The password is not valid.";
                default:
                    return "The account cannot be used.";
            }
        }
    }
}

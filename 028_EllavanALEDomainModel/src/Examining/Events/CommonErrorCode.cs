namespace Ellavan.ALE.DomainModel.Examining.Events
{
    /// <summary>
    /// NTSTATUS codes that the Security log writes as the status of a failed logon or credential
    /// validation (events 4625 and 4776).
    /// </summary>
    public enum CommonErrorCode : uint
    {
        UsernameMisspelledOrNotExist = 0xC0000064,

        UserPasswordIsWrong = 0xC000006A,

        AuthenticationInfoIncorrect = 0xC000006D,

        LogonUserToOutsideAuthorizedHours = 0xC000006F,

        LogonUserFromUnauthorizedWorkstation = 0xC0000070,

        UserPasswordHasExpired = 0xC0000071,

        UserAccountCurrentlyDisabled = 0xC0000072,

        UserAccountHasExpired = 0xC0000193,

        UserRequiredChangePasswordNextLogon = 0xC0000224,

        UserCurrentlyLockedOut = 0xC0000234
    }
}

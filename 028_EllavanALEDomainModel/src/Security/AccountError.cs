namespace Ellavan.ALE.DomainModel.Security
{
    /// <summary>
    /// Why an account cannot be used. The names of one reason share its value.
    /// </summary>
    public enum AccountError
    {
        UserNotFound = 1,

        LockedOut = 2,

        Disabled = 3,

        Expired = 4,

        PasswordIsNotValid = 5,

        AccountIsNotExist = UserNotFound,

        AccountIsLockedOut = LockedOut,

        AccountIsDisabled = Disabled
    }
}

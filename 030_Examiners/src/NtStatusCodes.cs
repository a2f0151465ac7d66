using Ellavan.ALE.DomainModel.Examining.Events;

/// <summary>
/// NTSTATUS values the examiner compares failed logons with.
/// </summary>
internal static class NtStatusCodes
{
    public const CommonErrorCode STATUS_ACCOUNT_LOCKED_OUT = CommonErrorCode.UserCurrentlyLockedOut;
}

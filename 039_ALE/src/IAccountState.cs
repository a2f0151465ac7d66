/// <summary>
/// Declares queries for an account's trial, activation and suspension status and its failure count.
/// </summary>
internal interface IAccountState
{
    bool IsTrial();
    bool IsActivated();
    bool IsSuspended();
    int GetFailureCount();
}

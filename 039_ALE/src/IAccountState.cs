internal interface IAccountState
{
    bool IsLocked();
    bool IsDisabled();
    bool IsSuspended();
    /// <summary>
    /// The failure count, returned alongside the lock, disable and suspend flags.
    /// </summary>
    int GetFailureCount();
}

/// <summary>
/// Returns fixed account answers: one remaining day, trial, activated and not suspended, on every
/// call.
/// </summary>
internal sealed class StubLicenseProvider : IAccountState
{
    public int GetFailureCount()
    {
        return 1;
    }

    public bool IsTrial()
    {
        return true;
    }

    public bool IsActivated()
    {
        return true;
    }

    public bool IsSuspended()
    {
        return false;
    }
}

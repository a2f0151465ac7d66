using System;

/// <summary>
/// Runs a background action behind a message dialog, using one presenter instance shared by all
/// calls.
/// </summary>
internal sealed class AuditTaskLauncher
{
    /// <summary>
    /// Created once for the whole type, so every launch uses the same presenter.
    /// </summary>
    private static IMessagePresenter<ComponentHost> m_AMBInstance = StoreFactory.Create<ComponentHost>();

    public static void LaunchWithBinding(string dialogHeadline, string dialogText, ComponentHost owner, Action<ComponentHost> asyncAction)
    {
        IMessagePresenter<ComponentHost> AMB = AuditTaskLauncher.m_AMBInstance;
        AMB.ShowMessage(dialogHeadline, dialogText, owner);
        AuditTaskLauncher.m_AMBInstance.Dispatch(asyncAction, owner);
    }
}

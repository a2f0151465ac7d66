/*
 * Shows a message through one shared static presenter and then passes the owner and the action to
 * that same presenter's Dispatch, always in that order.
 */
using System;

internal sealed class AuditTaskLauncher
{
    private static IMessagePresenter<ComponentHost2> m_AMBInstance = StoreFactory.Create<ComponentHost2>();

    public static void LaunchWithBinding(string dialogHeadline, string dialogText, ComponentHost2 owner, Action<ComponentHost2> asyncAction)
    {
        IMessagePresenter<ComponentHost2> AMB = AuditTaskLauncher.m_AMBInstance;
        AMB.ShowMessage(dialogHeadline, dialogText, owner);
        AuditTaskLauncher.m_AMBInstance.Dispatch(asyncAction, owner);
    }
}

namespace sessioninterfaces
{
    /// <summary>
    /// The data needed to mail subscription reports for one managed object.
    /// </summary>
    public interface ISubscriptionMailParameters
    {
        string ManagedObjectName { get; }
        string SubscriptionFilePath { get; }
        eSessionProvider Provider { get; }
        string ProductName { get; }
        string Sender { get; }
        string Header { get; }
        string Footer { get; }
    }
}

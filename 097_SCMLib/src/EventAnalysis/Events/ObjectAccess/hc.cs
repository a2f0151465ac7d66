namespace SCMLib.EventAnalysis.Events.ObjectAccess
{
    /// <summary>
    /// The object access events (handle requested, object accessed or changed, handle closed) of
    /// each Windows version, which OaEvent and its registry and file events read.
    /// </summary>
    internal sealed class hc : EventValidator
    {
        public hc()
        {
            foreach (int eventId in new[] { 560, 562, 567, 4656, 4657, 4658, 4663 })
                ValidEvents.Add(new QualifiedEvent(eventId, "Security"));
        }
    }
}

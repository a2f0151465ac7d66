namespace Ellavan.IUT.Library.Events
{
    /// <summary>
    /// Writes the tracker's events to the event log; the PEA writer it shares Event with does the
    /// work.
    /// </summary>
    public class EventWriter : Ellavan.PEA.Library.Events.EventWriter, IEventWriter
    {
    }
}

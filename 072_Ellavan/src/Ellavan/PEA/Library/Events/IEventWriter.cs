/*
 * Writes events and reports whether any errors or warnings occurred.
 */
namespace Ellavan.PEA.Library.Events
{
    public interface IEventWriter
    {
        void WriteEvent(Event @event);

        bool WasErrors { get; }
        bool WasWarnings { get; }
    }
}

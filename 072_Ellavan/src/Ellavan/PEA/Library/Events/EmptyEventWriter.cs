/*
 * Event writer that discards every event, so both flags always read false.
 */
using System.Windows.Forms;

namespace Ellavan.PEA.Library.Events
{
    public class EmptyEventWriter : IEventWriter
    {
        private readonly bool _wasErrors = false;
        private readonly bool _wasWarnings = false;

        public bool WasErrors
        {
            get { return this._wasErrors; }
        }

        public bool WasWarnings
        {
            get { return this._wasWarnings; }
        }
        
        public void WriteEvent(Event @event)
        {}
    }
}

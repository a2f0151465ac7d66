using System;

namespace SCMLib.EventLogManagement
{
    /// <summary>
    /// An event record of the stored log has not the element or value the reader expects.
    /// </summary>
    public class RecordNotFoundException : Exception
    {
        public RecordNotFoundException()
        {
        }
    }
}

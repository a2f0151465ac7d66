/*
 * Wraps another FsEvent conveyer, forwarding every write and flush while counting each event as an
 * access or a change according to IsAccess.
 */
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util;

namespace FSCRLib.Impl
{
    class FsEventOutputCounter : IOutputConveyer<FsEvent>
    {
        int accessesCount;
        int changesCount;

        IOutputConveyer<FsEvent> output;

        internal FsEventOutputCounter(IOutputConveyer<FsEvent> output)
        {
            this.output = output;
        }

        public int AccessesCount
        {
            get { return accessesCount; }
        }

        public int ChangesCount
        {
            get { return changesCount; }
        }

        public void Write(FsEvent item)
        {
            // The event is forwarded before it is counted, so an event whose inner Write throws is
            // not counted.
            output.Write(item);

            if (item.IsAccess)
                accessesCount++;
            else
                changesCount++;
        }

        public void Flush()
        {
            output.Flush();
        }
    }
}

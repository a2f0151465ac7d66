/*
 * Holds the Isilon log share, limits and parse config; Ipc defaults to an EventParseConfig.
 */
using FSCRLib.Isilon.IsilonSyslogEvent;

namespace FSCRLib.DataCollectors.EventLog
{
    internal class IsilonCollectionSettings
    {
        internal string LogSharePath;
        internal int LogDateTolerance;
        internal int EventLimit;
        internal int EventPerMByteArchiveFactor;
        internal IParseConfig Ipc = new FSCRLib.Isilon.EventParseConfig();
    }
}

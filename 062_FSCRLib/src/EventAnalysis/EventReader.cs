/*
 * Turns raw audit-log lines into parsed event objects for one server. EventReader hands out
 * EventConveyer instances that all share one RawDataProvider. The provider holds the lines, the
 * server type and a log format (WinLog). That format is either passed in or detected once, on
 * first request, by scanning the lines for known event ids. On its first Read, each conveyer opens
 * a fresh pass over the lines and fetches the format, which then decides which ids are accepted
 * and which parsed-event class each line becomes. Rejected or unparsable lines are skipped,
 * timestamps are forced to increase, and an undetectable format ends reading with null.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using FSCRLib.ServerAnalysis;
using FSCRLib.TaskInfo;
using FSCRLib.Streams.FileStream.OAParser;
using FSCRLib.Isilon;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Celerra.Decompression;
using FSCRLib.Celerra;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.FileStream.OAParser.Netapp;
using FSCRLib.Streams.Util.Readers;
using FSCRLib.EventAnalysis.NetApp;
using FSCRLib.Unix;
using FSCRLib.Unix.Samba;
using FSCRLib.Isilon.Analysis;

namespace FSCRLib.EventAnalysis
{
    /// <summary>
    /// Raised when no log format can be chosen for the data; its Message is always the localized
    /// resource text, whatever was passed when it was created.
    /// </summary>
    [Serializable]
    public class EventsNotFoundException : Exception
    {
        public override string Message
        {
            get
            {
                return Properties.Resources.NoSuitableEventsWereFound;
            }
        }
    }

    public class EventReader : IInputProvider<IEvent>
    {
        /// <summary>
        /// Shared by every conveyer this reader creates, so format detection runs at most once per
        /// reader.
        /// </summary>
        private readonly RawDataProvider _provider;

        /// <summary>
        /// Id sets used both to detect the log format and to pick the parsed-event class per line;
        /// the public properties at the end expose read-only copies of them.
        /// </summary>
        private static readonly ICollection<int> _celerraEvents;
        private static readonly ICollection<int> _netappEvents;
        private static readonly ICollection<int> _preVistaOaEvents;
        private static readonly ICollection<int> _vistaOaEvents;
        private static readonly ICollection<int> _vistaSecurityEvents;
        private static readonly ICollection<int> _vistaFileShareEvents;
        private static readonly ICollection<int> _vistaFileShareAccessEvents;
        private static readonly ICollection<int> _netappCModeOaEvents;

        /// <summary>
        /// Holds the raw lines and lazily works out their WinLog format from the server type and
        /// the event ids found in them.
        /// </summary>
        private class RawDataProvider
        {
            private readonly TaskInfo.ServerType _serverType;
            private readonly IEnumerable<string> _data;
            private readonly string _userFriendlyString;
            /// <summary>
            /// Marks the format as known, so the WinLog getter does not scan the data again; it
            /// stays false when no format was given to the constructor.
            /// </summary>
            private bool _winLogSet;
            private WinLog _winLog;

            public RawDataProvider(
                IEnumerable<string> data,
                TaskInfo.ServerType serverType,
                string userFriendlyString)
            {
                _data = data;
                _userFriendlyString = userFriendlyString;
                _serverType = serverType;
            }


            public RawDataProvider(
                IEnumerable<string> data,
                TaskInfo.ServerType serverType,
                string userFriendlyString,
                WinLog winLog) : this(data, serverType, userFriendlyString)
            {
                _winLog = winLog;
                _winLogSet = true;
            }

            public string UserFriendlyString
            {
                get { return _userFriendlyString; }
            }

            /// <summary>
            /// The first read without a supplied format runs GetWinLog over the whole data and
            /// caches the result, Unknown included.
            /// </summary>
            public WinLog WinLog
            {
                get
                {
                    if (!_winLogSet)
                    {
                        _winLog = GetWinLog(_data);
                        _winLogSet = true;
                    }
                    return _winLog;
                }
            }

            public void SetWinLog(WinLog winLog)
            {
                _winLog = winLog;
            }

            /// <summary>
            /// Each call starts a new pass over the same line sequence, independent of any pass
            /// already made by GetWinLog or by another conveyer.
            /// </summary>
            public IDisposableInputConveyer<string> CreateInput()
            {
                return new ReaderToConveyer<string>(_data).CreateInput();
            }

            /// <summary>
            /// Celerra returns at once without reading any line, and NetApp starts from the NetApp
            /// default. Otherwise lines are scanned until an id settles the format: some ids stop
            /// the scan, others only record a guess and go on. If nothing matches, the result stays
            /// Unknown, and this method never yields Isilon.
            /// </summary>
            private WinLog GetWinLog(IEnumerable<string> log)
            {
                WinLog result = WinLog.Unknown;

                if (_serverType == TaskInfo.ServerType.Celerra)
                {
                    result = WinLog.Celerra;
                    return result;
                }
                else if (_serverType == TaskInfo.ServerType.NetApp)
                {
                    result = WinLog.NetApp;
                }

                // A line whose event id is missing or not numeric makes int.Parse throw out of
                // this method rather than being skipped.
                foreach (string line in log)
                {
                    var eventMap = AdevtParser.ParseAdevt(line);
                    int eventId = int.Parse(eventMap[ADEVT.EventId]);

                    // Pre-Vista ids record NetApp or W2K3 as a guess but keep scanning, unless the
                    // id is 560, or 567 on a Windows server.
                    if (_preVistaOaEvents.Contains(eventId))
                    {
                        if (_serverType == TaskInfo.ServerType.NetApp)
                        {
                            result = WinLog.NetApp;
                        }
                        else if (_serverType == TaskInfo.ServerType.WindowsServer)
                        {
                            result = WinLog.W2K3;
                        }
                        
                        //check special case:
                        if (eventId == 560)
                        {
                            // Worked example: a WindowsServer line with id 560 and no
                            // ContainerIndex field ends the scan with W2K; with that field present
                            // it ends with W2K3.
                            if (_serverType == TaskInfo.ServerType.WindowsServer)
                            {
                                if (!eventMap.ContainsKey(ADEVT.ContainerIndex))
                                {
                                    result = WinLog.W2K;
                                    break;
                                }
                                else
                                {
                                    result = WinLog.W2K3;
                                    break;
                                }
                            }
                            else if (_serverType == TaskInfo.ServerType.NetApp)
                            {
                                // On NetApp the NetAppDataAccess field in an id 560 line separates
                                // NetApp18 from plain NetApp.
                                if (eventMap.ContainsKey(ADEVT.NetAppDataAccess))
                                {
                                    result = WinLog.NetApp18;
                                    break;
                                }
                                else
                                {
                                    result = WinLog.NetApp;
                                    break;
                                }
                            }
                            // An id 560 line ends the scan for any server type, leaving the
                            // earlier guess for server types other than Windows and NetApp.
                            break;
                        }
                        else if (eventId == 567)
                        {
                            // On a Windows server, 567 settles W2K3; on other server types it only
                            // leaves the guess set above and the scan continues.
                            if (_serverType == TaskInfo.ServerType.WindowsServer)
                            {
                                result = WinLog.W2K3;
                                break;
                            }
                        }
                    }
                    else if (_vistaOaEvents.Contains(eventId) ||
                             eventId == 4624 // Logon 
                             )
                    {
                        // A Vista object-access id or a logon (4624) stops the scan: W2K8 for
                        // Windows, NetAppCMode for NetApp, and the current guess otherwise.
                        if (_serverType == TaskInfo.ServerType.WindowsServer)
                        {
                            result = WinLog.W2K8;
                            break;
                        }
                        else if (_serverType == TaskInfo.ServerType.NetApp)
                        {
                            result = WinLog.NetAppCMode;
                            break;
                        }
                        break;
                    }
                    else if (_vistaFileShareEvents.Contains(eventId) ||
                             _vistaFileShareAccessEvents.Contains(eventId) ||
                             _vistaSecurityEvents.Contains(eventId))
                    {
                        // File-share and security ids imply W2K8 for any server type, but the scan
                        // continues, so a later line can still change the result.
                        result = WinLog.W2K8;
                    }
                    else if (_netappCModeOaEvents.Contains(eventId) && _serverType == TaskInfo.ServerType.NetApp)
                    {
                        // C-mode ids count only on NetApp servers; on other types the line is
                        // ignored.
                        result = WinLog.NetAppCMode;
                        break;
                    }
                }

                return result;
            }
        }


        public WinLog WinLog
        {
            get { return _provider.WinLog; }
        }

        internal EventReader(IEnumerable<string> data, TaskInfo.ServerType serverType, string userFriendlyString)
        {
            _provider = new RawDataProvider(data, serverType, userFriendlyString);
        }

        internal EventReader(IEnumerable<string> data, TaskInfo.ServerType serverType, string userFriendlyString, WinLog winLog)
        {
            _provider = new RawDataProvider(data, serverType, userFriendlyString, winLog);
        }

        public IDisposableInputConveyer<IEvent> CreateInput()
        {
            return new EventConveyer(_provider);
        }

        /// <summary>
        /// A single pass that yields one parsed event per Read and returns null at the end of the
        /// data or when no format is found.
        /// </summary>
        private class EventConveyer : DisposableInputConveyer<IEvent>
        {
            private IDisposableInputConveyer<string> _rawConveyer;
            /// <summary>
            /// Time of the last event returned, used to keep returned timestamps strictly
            /// increasing within this pass.
            /// </summary>
            private DateTime _prevDate;

            private readonly RawDataProvider _provider;
            private WinLog _winLog;
            private bool _inputInitialized;

            public EventConveyer(RawDataProvider provider)
            {
                _provider = provider;
            }

            /// <summary>
            /// Runs on the first Read only. The flag is set last, so a failed format lookup leaves
            /// it unset, and each later Read tries again.
            /// </summary>
            private void InitInput()
            {
                if (!_inputInitialized)
                {
                    _prevDate = DateTime.MinValue;
                    if (_rawConveyer != null) { _rawConveyer.Dispose(); }
                    
                    _rawConveyer = _provider.CreateInput();
                    _winLog = _provider.WinLog;
                    // Throwing here is caught in Read, which traces the reader's friendly name and
                    // returns null, so callers see an empty stream instead of an error.
                    if (_winLog == WinLog.Unknown)
                        throw new EventsNotFoundException();
                    
                    _inputInitialized = true;
                }
            }

            public override IEvent Read()
            {
                try
                {
                    InitInput();
                    string raw;
                    // Loops past lines that ParseEvent rejects (null) or that throw, so one Read
                    // can consume many raw lines before it returns an event.
                    while ((raw = _rawConveyer.Read()) != null)
                    {
                        try
                        {
                            ParsedEventBase parsedEvent = ParseEvent(raw);
                            if (parsedEvent != null)
                                return parsedEvent;
                        }
                        catch (Exception ex)
                        {
                            Tracer.TraceFormatInfo("Event was not parsed: {0}{2}{1}", raw, ex);
                        }
                    }

                    return null;
                }
                catch (EventsNotFoundException ex)
                {
                    Tracer.TraceFormatInfo("EventReader: {0} {1}.", _provider.UserFriendlyString, ex.Message);
                    return null;
                }
            }

            /// <summary>
            /// Returns null for ids the current format does not accept, and builds the matching
            /// parsed-event class for accepted ones. The id is read with the XML reader for
            /// NetAppCMode and with the W2k3 reader for every other format.
            /// </summary>
            private ParsedEventBase ParseEvent(string rawLine)
            {
                ParsedEventBase result = null;

                // Determine event Id
                int eventId;
                if (_winLog == WinLog.NetAppCMode)
                    eventId = XmlEventBase.GetEventId(rawLine);
                else 
                    eventId = W2k3ParsedEventBase.GetEventId(rawLine);               
                
                // Parse event
                if (_winLog == WinLog.W2K)
                {
                    if (_preVistaOaEvents.Contains(eventId))
                        result = new W2kFileEvent();
                    else
                        return null;
                }
                else if (_winLog == WinLog.W2K3)
                {
                    if (_preVistaOaEvents.Contains(eventId))
                        result = new W2k3FileEvent();
                    else
                        return null;
                }
                else if (_winLog == WinLog.W2K8)
                {
                    if (_vistaOaEvents.Contains(eventId))
                        result = new W2k8FileEvent();
                    else if (_vistaFileShareAccessEvents.Contains(eventId))
                        result = new W2k8FileShareAccessEvent();
                    else if (_vistaFileShareEvents.Contains(eventId))
                        result = new W2k8FileShareModifyEvent();
                    else if (_vistaSecurityEvents.Contains(eventId))
                        result = new W2k8FileSecurityEvent();
                    else
                        return null;
                }
                else if (_winLog == WinLog.Celerra)
                {
                    if (_celerraEvents.Contains(eventId))
                        result = new CelerraOaEvent();
                    else
                        return null;
                }
                else if (_winLog == WinLog.NetApp)
                {
                    if (_netappEvents.Contains(eventId))
                        result = new NetAppOaEvent();
                    else
                        return null;
                }
                else if (_winLog == WinLog.NetApp18)
                {
                    if (_netappEvents.Contains(eventId))
                        result = new NetApp18OaEvent();
                    else
                        return null;
                }
                else if (_winLog == WinLog.NetAppCMode)
                {
                    if (_netappCModeOaEvents.Contains(eventId))
                        result = new NetAppCModeOaEvent();
                    else
                        return null;
                }
                else if (_winLog == WinLog.Isilon)
                {
                    // Isilon accepts every line without checking the id.
                    result = new IsilonEvent();
                }
                else
                {
                    // This throw reaches the per-line catch in Read, so the line is traced and
                    // skipped rather than ending the pass.
                    throw new EventsNotFoundException();
                }                

                // Set Event data
                result.SetLine(rawLine);

                // Worked example: two events stamped 10:00:00.0000000 come out as that time and
                // that time plus one tick (100 ns). Isilon times are kept as read, but they still
                // update _prevDate.
                if (_winLog != WinLog.Isilon && result.Time <= _prevDate)
                    result.Time = _prevDate.AddTicks(1);
                _prevDate = result.Time;

                return result;
            }

            /// <summary>
            /// Only the raw conveyer is owned here; the shared provider is left untouched.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (_rawConveyer != null)
                    _rawConveyer.Dispose();
            }
        }

        #region Event collections

        /// <summary>
        /// Each property returns a new read-only list, so callers cannot change the sets used for
        /// detection and parsing.
        /// </summary>
        public static ICollection<int> PreVistaOaEvents
        {
            get { return new List<int>(_preVistaOaEvents).AsReadOnly(); }
        }

        public static ICollection<int> VistaOaEvents
        {
            get { return new List<int>(_vistaOaEvents).AsReadOnly(); }
        }

        public static ICollection<int> VistaSecurityEvents
        {
            get { return new List<int>(_vistaSecurityEvents).AsReadOnly(); }
        }

        public static ICollection<int> VistaFileShareEvents
        {
            get { return new List<int>(_vistaFileShareEvents).AsReadOnly(); }
        }

        public static ICollection<int> VistaFileShareAccessEvents
        {
            get { return new List<int>(_vistaFileShareAccessEvents).AsReadOnly(); }
        }

        public static ICollection<int> NetappCModeOaEvents
        {
            get { return new List<int>(_netappCModeOaEvents).AsReadOnly(); }
        }
        #endregion
    }    
}

/*
 * Builds the event input chain for a single Isilon node. GetInput groups the audit log paths from
 * every session by server name and makes one EventReader per server over a zip reader. It
 * optionally wraps each reader in the time filter and merges all readers by event time. Each
 * merged event then goes through the version-stamping filter and after that the user-resolving
 * filter. IsilonFilter is a separate altering filter over FileEvent that sets the close time and
 * drops failed events by error code. SyslogConverter parses syslog events and drops those its
 * parse rejects.
 */
using System;
using System.Collections.Generic;
using System.IO;

using FSCRLib.EventAnalysis.Filters;
using FSCRLib.Isilon;
using FSCRLib.ServerAnalysis;
using FSCRLib.ServerSessions;
using FSCRLib.ServerSessions.Version2;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.Streams.Util.Readers;

using Ellavan.Utils;
using Ellavan.FSA;

namespace FSCRLib.EventAnalysis
{
    #region Filters

    class IsilonFilter : AlteringFilter<FileEvent>
    {
        private bool succeed;
        private List<UInt32> codes = new List<UInt32>();

        /// <summary>
        /// AddRange copies the codes, so later changes to the caller's collection do not reach this
        /// filter.
        /// </summary>
        public IsilonFilter(ICollection<UInt32> codes, bool succeed)
        {
            this.codes.AddRange(codes);
            this.succeed = succeed;
        }

        protected override IFilterCore CreateFilterCore()
        {
            // Every core created here shares the same codes list.
            return new FilterCore(codes, succeed);
        }

        private sealed class FilterCore : IFilterCore
        {
            private ICollection<UInt32> codes;
            private bool succeed;

            public FilterCore(ICollection<UInt32> codes, bool succeed)
            {
                this.codes = codes;
                this.succeed = succeed;
            }

            /// <summary>
            /// Sets Closed equal to Time. BaseEvent must be an IsilonEvent or ArgumentException is
            /// thrown. Returning false drops the event.
            /// </summary>
            public bool Mangle(ref FileEvent fe)
            {
                fe.Closed = fe.Time;

                var ie = fe.BaseEvent as IsilonEvent;
                if (ie == null)
                    throw new ArgumentException();

                // An ErrorCode of 0 always passes. A nonzero code not in codes is dropped. A
                // listed code is dropped only when succeed is set and bit 0x1000000 of
                // RequestedAccessMask is set. Example: code 5 listed, succeed true, mask 0x1000001
                // is dropped; with mask 0x1 it is kept.
                if (ie.ErrorCode != 0 &&
                    (!codes.Contains(ie.ErrorCode) ||
                    (succeed &&
                    (((uint)ie.RequestedAccessMask & 0x1000000) > 0))))
                    return false;
                
                return true;
            }
        }
    }

    #endregion

    internal class IsilonLogProvider : ILogProvider
    {
        /// <summary>
        /// The resolver and version are wrapped once here, and those wrappers are reused on every
        /// GetInput call. The log type is fixed to WinLog.Isilon.
        /// </summary>
        public IsilonLogProvider(IList<ServerSession> items,
                                 BaseNode node,
                                 string dataPath,
                                 EventTimeFilter filter,
                                 SidResolver nameResolver,
                                 Version version)
        {
            sessions = items;
            this.node = node;
            this.dataPath = dataPath;
            this.filter = filter;
            userProvider = new UserProvider(nameResolver);
            versionProvider = new VersionProvider(version);
            logType = WinLog.Isilon;
            isiVersion = version;
        }

        #region ILogProvider Members

        public ICollection<BaseNode> Nodes
        {
            // A new read-only, one-element list is built on each access.
            get { return new List<BaseNode>(new BaseNode[] { node }).AsReadOnly(); }
        }

        /// <summary>
        /// The argument is ignored; every node reports the same log type.
        /// </summary>
        public WinLog GetLogType(BaseNode node)
        {
            return logType;
        }

        /// <summary>
        /// Only the node given to the constructor, as judged by NodeComparer1, is accepted; any
        /// other throws.
        /// </summary>
        public IInputProvider<IEvent> GetInput(BaseNode forNode)
        {
            // CHECK preconditions
            if (!new NodeComparer1().Equals(forNode, node))
                throw new ArgumentException(null, "forNode");

            // Server names are compared ignoring case, so "NAS1" and "nas1" share one list and one
            // reader.
            var allLogFiles = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (ServerSession session in sessions)
            {
                foreach (EventLogFile elf in session.EventLogs)
                {
                    // Any non-audit log file aborts the whole call, even after other files have
                    // been collected.
                    if (elf.FileType != EventLogFile.EventLogType.Audit)
                        throw new InvalidOperationException();

                    List<string> files;
                    if (!allLogFiles.TryGetValue(elf.ServerName, out files))
                        allLogFiles[elf.ServerName] = files = new List<string>();
                    // Paths within a server follow session order, then log order within each
                    // session.
                    files.Add(Funcs.Combine(dataPath, elf.FileName));
                        string full_name = Funcs.Combine(dataPath, elf.FileName);
                    // The size is probed only for tracing. A file that cannot be read is logged
                    // but its path stays in the list.
                    try {
                        long file_size = new FileInfo(full_name).Length;
                        Tracer.TraceFormatInfo("File '{0}' is available, size = {1}.", full_name, file_size);

                    }
                    catch (Exception err) {
                        Tracer.TraceFormatInfo("File '{0}' cannot be accessed, error occured: '{1}'.", full_name, err);
                    }
                }
            }

            {
                var providers = new List<IInputProvider<IEvent>>();

                foreach (var item in allLogFiles)
                {
                    // One reader covers all of a server's files.
                    var er = new EventReader(new AuditLogZipReader((ICollection<string>)item.Value),
                        TaskInfo.ServerType.Isilon,
                        item.Key,
                        logType);

                    // The time filter wraps each per-server reader before merging, so filtering
                    // happens before events are ordered across servers.
                    if (filter != null)
                        providers.Add(filter.CreateInputProvider(er));
                    else
                        providers.Add(er);
                }

                // The merger interleaves servers by event time. The user filter reads from the
                // version filter, so IsiVersion is set on each event before InitUser runs.
                return userProvider.CreateInputProvider(versionProvider.CreateInputProvider(new ConveyerMerger<IEvent>(providers, new EventByTimeComparer<IEvent>())));
            }
        }

        #endregion

        /// <summary>
        /// Returns the same core every time, so every input chain shares one resolver wrapper.
        /// </summary>
        private sealed class UserProvider : AlteringFilter<IEvent>
        {
            private FilterCore filterCore;

            public UserProvider(SidResolver userProvider)
            {
                filterCore = new FilterCore(userProvider);
            }

            protected override IFilterCore CreateFilterCore()
            {
                return filterCore;
            }

            internal sealed class FilterCore : IFilterCore
            {
                private SidResolver userProvider;

                public FilterCore(SidResolver userProvider)
                {
                    this.userProvider = userProvider;
                }

                /// <summary>
                /// Non-Isilon events pass unchanged; this filter never drops an event.
                /// </summary>
                public bool Mangle(ref IEvent ie)
                {
                    var iev = ie as IsilonEvent;
                    if (iev != null)
                        iev.InitUser(userProvider);
                    return true;
                }
            }
        }

        /// <summary>
        /// Stamps the Isilon version onto events through one shared core.
        /// </summary>
        private sealed class VersionProvider : AlteringFilter<IEvent>
        {
            private FilterCore filterCore;
            public VersionProvider(Version version)
            {
                filterCore = new FilterCore(version);
            }

            protected override IFilterCore CreateFilterCore()
            {
                return filterCore;
            }

            internal sealed class FilterCore : IFilterCore
            {
                private Version isiVersion;

                public FilterCore(Version version)
                {
                    isiVersion = version;
                }

                /// <summary>
                /// Only IsilonEvent instances get the version; all events are kept.
                /// </summary>
                public bool Mangle(ref IEvent ie)
                {
                    var iev = ie as IsilonEvent;
                    if (iev != null)
                        iev.IsiVersion = isiVersion;

                    return true;
                }
            }
        }

        /// <summary>
        /// Parses raw syslog events in place using the given parse configuration.
        /// </summary>
        private sealed class SyslogConverter : AlteringFilter<IEvent>
        {
            private IFilterCore filterCore;

            public SyslogConverter(EventParseConfig config)
            {
                filterCore = new FilterCore(config);
            }

            protected override IFilterCore CreateFilterCore()
            {
                return this.filterCore;
            }

            internal sealed class FilterCore : IFilterCore
            {
                private EventParseConfig config;

                public FilterCore(EventParseConfig config)
                {
                    this.config = config;
                }

                /// <summary>
                /// The result of Parse decides whether the event is kept, so a false parse drops
                /// it. A parse exception is traced and the event is still kept. Non-syslog events
                /// always pass.
                /// </summary>
                public bool Mangle(ref IEvent ie)
                {
                    var iev = ie as IsilonSyslogEvent;
                    if (iev != null)
                    {
                        try
                        {
                            return iev.Parse(config);
                        }
                        catch (Exception ex)
                        {
                            Tracer.TraceFormatInfo("Failed parse event '{0}'! Exception: {1}", iev.RawString, ex);
                            return true;
                        }
                    }

                    return true;
                }
            }
        }

        BaseNode node;
        string dataPath;
        /// <summary>
        /// Held by reference and walked again on each GetInput call.
        /// </summary>
        IList<ServerSession> sessions;
        EventTimeFilter filter;
        UserProvider userProvider;
        VersionProvider versionProvider;
        readonly WinLog logType;
        Version isiVersion;
    }
}

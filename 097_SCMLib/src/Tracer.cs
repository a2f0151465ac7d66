/*
 * Tracer filters messages by a numeric level against the global TraceLevel, formats them and
 * passes them to the Ellavan logger, either under a trace source id or without one. The source id
 * comes from the calling thread's own value or from a string resolved through a cache of ids. Ids
 * bound to a Guid with BindTraceSourceIdToDirectoryListener are re-registered with that Guid
 * before each message. UnitTestDetector checks the loaded assemblies once, when the type is first
 * used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Ellavan.Common.Logger.ObjectModel;

namespace SCMLib
{
    public class Tracer
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy, which starts as null on every thread until
        /// ThreadLocalSourceId is set there.
        /// </summary>
        [ThreadStatic]
        private static TraceSourceId threadLocalSourceId;

        /// <summary>
        /// A lower value means a more important message: a message passes when its value is at most
        /// TraceLevel, so with the default TraceLevel of 25 DefaultLevel passes and Level50 is
        /// dropped.
        /// </summary>
        public enum Level : uint
        {
            DefaultLevel = 25,

            Level50 = 50,

            Level100 = 100,

            /// <summary>Progress of a long operation (a session saved), at the default level.</summary>
            PROGRESS = DefaultLevel
        }

        /// <summary>
        /// Keeps one TraceSourceId per name, compared ordinally, so repeated traces with the same
        /// string reuse one instance; every access locks the dictionary itself.
        /// </summary>
        private static Dictionary<string, TraceSourceId> strIdTable = new Dictionary<string, TraceSourceId>(StringComparer.Ordinal);
        /// <summary>
        /// Maps a source id to the Guid given at binding; it is locked on every read and write
        /// because any thread may trace or bind.
        /// </summary>
        private static Dictionary<TraceSourceId, Guid> easyIdTable = new Dictionary<TraceSourceId, Guid>();

        public static uint TraceLevel { get; set; } = (uint)Level.DefaultLevel;

        public static string ThreadLocalSourceId
        {
            get
            {
                var id = threadLocalSourceId;

                return id is not null ? id.Name : null;
            }
            set
            {
                // Each assignment builds a new TraceSourceId rather than taking one from
                // strIdTable; assigning null makes later traces on this thread go out without a
                // source.
                threadLocalSourceId = value is not null ? new(value) : null;
            }
        }

        public static void Init(uint traceLevel)
        {
            TraceLevel = traceLevel;
        }

        public static bool TraceInfo(uint level, string obj)
        {
            if (level <= TraceLevel)
            {
                // The string goes in as the single format argument, so braces inside it are not
                // read as placeholders; the message then goes through the DefaultLevel overload.
                TraceFormatInfo("{0}", obj);
                return true;
            }

            return false;
        }

        public static bool TraceInfo(Level level, string obj)
        {
            if ((uint)level <= TraceLevel)
            {
                TraceFormatInfo("{0}", obj);
                return true;
            }

            return false;
        }

        public static bool TraceInfo(string obj)
        {
            return TraceInfo((Level)(int)Level.DefaultLevel, obj);
        }

        public static void BindTraceSourceIdToDirectoryListener(Guid dlId, TraceSourceId tsId)
        {
            // Binding the same source id again replaces its earlier Guid.
            lock (easyIdTable)
                easyIdTable[tsId] = dlId;
        }

        public static bool TraceIdFormatInfo(string tsIdstr, string format, params object[] obj)
        {
            return
                TraceFormatInfo(tsIdstr, (Level)(int)Level.DefaultLevel, format, obj);
        }

        public static bool TraceFormatInfo(Level level, string format, params object[] obj)
        {
            var tsId = threadLocalSourceId;

            return TraceUndoubtedly(
                                   tsId
                                   , level
                                   , format
                                   , obj
                                   );
        }

        public static bool TraceFormatInfo(string tsIdstr, Level level, string format, params object[] obj)
        {
            if (tsIdstr is null)
                throw new ArgumentNullException(nameof(tsIdstr));

            TraceSourceId tsId;

            // The first call with a given name creates and stores its id, and later calls reuse
            // it; the lock covers only the lookup and insert, not the logging.
            lock (strIdTable)
                if (!strIdTable.TryGetValue(tsIdstr, out tsId))
                {
                    tsId = new(tsIdstr);

                    strIdTable.Add(tsIdstr, tsId);
                }


            return TraceUndoubtedly(
                                   tsId
                                   , level
                                   , format
                                   , obj
                                   );
        }

        public static bool TraceFormatInfo(string format, params object[] obj)
        {
            return TraceFormatInfo((Level)(int)Level.DefaultLevel, format, obj);
        }

        private static bool FindEasyId(TraceSourceId id, out Guid EasyId)
        {
            lock (easyIdTable)
                return easyIdTable.TryGetValue(id, out EasyId);
        }

        private static bool TraceUndoubtedly(
                                            TraceSourceId threadLocalSourceId
                                            , Level level
                                            , string format
                                            , params object[] obj
                                            )

        {
            // This is reached when a caller passes an explicit null in place of the params array.
            if (obj is null)
                throw new ArgumentNullException(nameof(obj));

            // The level is checked before formatting, so dropped messages cost no formatting work.
            if ((uint)level > TraceLevel)
                return false;

            string formattedString = TraceFormattedString(format, obj);


            if (threadLocalSourceId != null)
            {
                // A bound source is removed and added back with its Guid on every message, so a
                // binding made after the source was first used still takes effect.
                if (FindEasyId(threadLocalSourceId, out Guid easyId) == true)
                {
                    Ellavan.Common.Logger.Client.Logger.RemoveSource(threadLocalSourceId);
                    Ellavan.Common.Logger.Client.Logger.AddOrUpdateSource(easyId, threadLocalSourceId);
                }
                else
                {
                    Ellavan.Common.Logger.Client.Logger.AddOrUpdateSource(threadLocalSourceId);
                }
                Ellavan.Common.Logger.Client.Logger.TraceInformation(threadLocalSourceId, formattedString);
            }
            else
                Ellavan.Common.Logger.Client.Logger.TraceInformation(formattedString);

            return true;
        }

        private static string TraceFormattedString(string format, object[] obj)
        {
            try
            {
                return Funcs.Formatter(format, obj);
            }
            catch (Exception)
            {
                // Any formatting exception falls back to listing each argument on its own line
                // after the raw format, e.g. format "{0} {1}" with arguments a and b gives the
                // format, the marker text, then a and b on separate lines.
                var builder = new StringBuilder();
                foreach (var o in obj)
                {
                    builder.AppendLine($"{o}");
                }

                return format + " SYSTEM MSG : ALL PARAMETERS STRING :" + builder;
            }
        }
    }

    public static class UnitTestDetector
    {
        public static bool IsInUnitTest { get; }

        /// <summary>
        /// The static constructor runs once before the first access, so IsInUnitTest is fixed for
        /// the process; it matches assemblies whose full name begins with that simple name followed
        /// by a comma.
        /// </summary>
        static UnitTestDetector()
        {
            string unitTestFramework = "Microsoft.VisualStudio.QualityTools.UnitTesting.Framework, ";

            IsInUnitTest = 
                AppDomain.CurrentDomain.GetAssemblies()
                   .Any(x => x.FullName.StartsWith(unitTestFramework));
        }
    }
}

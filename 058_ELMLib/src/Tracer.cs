/*
 * Filters trace output by one process-wide numeric level: a message is written when its level is
 * at most the current level, and each method returns whether it was written. The level stays 0
 * until InitFromRegistry or Init sets it, so before that only level-0 messages pass.
 */
using System.Diagnostics;
using ELMLib;

namespace ELMLib
{
    public class Tracer
    {
        static uint traceLevel;

        public static uint TraceLevel
        {
            get { return traceLevel; }
        }

        public static void InitFromRegistry()
        {
            traceLevel = TraceSettings.GetTraceLevel();
        }

        public static void Init(uint traceLevel)
        {
            Tracer.traceLevel = traceLevel;
        }

        public static bool TraceError(uint level, string str)
        {
            // For example, a current level of 2 lets messages at 0, 1 and 2 through and drops
            // those at 3.
            bool traced = level <= traceLevel;
            if (traced)
                Trace.TraceError(str);
            return traced;
        }

        public static bool TraceWarning(uint level, string str)
        {
            bool traced = level <= traceLevel;
            if (traced)
                Trace.TraceWarning(str);
            return traced;
        }

        public static bool TraceInfo(uint level, string str)
        {
            bool traced = level <= traceLevel;
            if (traced)
                Trace.TraceInformation(str);
            return traced;
        }

        public static bool TraceInfo(uint level, string format, params object[] args)
        {
            // Formatting happens only when arguments are given, so a text with braces and no
            // arguments passes unchanged; with arguments it is formatted even if the level then
            // suppresses it.
            return TraceInfo(level, args.Length == 0 ? format : string.Format(format, args));
        }

        public static bool TraceWarning(uint level, string format, params object[] args)
        {
            return TraceWarning(level, args.Length == 0 ? format : string.Format(format, args));
        }
    }
}

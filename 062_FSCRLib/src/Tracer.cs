/*
 * Filters diagnostic messages by a numeric trace level and writes those that pass through
 * System.Diagnostics.Trace.TraceInformation. The level and the access error limit live in static
 * fields. They start at the TraceSettings defaults and are replaced by Init or InitFromRegistry.
 * The TraceInfo, TraceErrors and TraceFormatInfo(string, ...) overloads all end in
 * TraceFormatInfo(TraceLevel, ...), which does the formatting and writing. Exception tracing is
 * further capped by an ExceptionCounter, so a counter that is full suppresses the message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using FSCRLib.ServerSessions;

namespace FSCRLib
{
    /// <summary> Trace. </summary>
    public class Tracer
    {
        /// <summary> Trace levels. </summary>
        public static uint Level
        {
            get { return currentTraceLevel; }
        }

        /// <summary> Limit of traced access errors. </summary>
        public static uint AccessErrorLimit
        {
            get { return currentAccessErrorLimit; }
        }

        /// <summary> Reads trace settings from registry. </summary>
        public static void InitFromRegistry()
        {
            currentTraceLevel = TraceSettings.ReadTraceLevel();
            currentAccessErrorLimit = TraceSettings.ReadAccessErrorLimit();
        }

        /// <summary> Trace init. </summary>
        public static void Init(uint traceLevel, uint accessErrorLimit)
        {
            currentTraceLevel = traceLevel;
            currentAccessErrorLimit = accessErrorLimit;
        }

        /// <summary> Writes trace message. </summary>
        public static bool TraceInfo(uint level, object inData)
        {
            // A numeric level that passes here is checked again against TraceLevel.Info inside
            // TraceFormatInfo. With a current level of 2, level 1 passes this test, but Info (3)
            // then fails it and false is returned.
            if (level <= currentTraceLevel)
            {
                return TraceFormatInfo("{0}", inData);
            }
            return false;
        }

        /// <summary> Writes trace message. </summary>
        public static bool TraceInfo(TraceLevel level, object inData)
        {
            // TraceLevel values map to Off=0 up to Verbose=4, so with the default level of 25
            // every enum level passes.
            if ((uint)((int)level) <= currentTraceLevel)
            {
                return TraceFormatInfo("{0}", inData);
            }
            return false;
        }

        /// <summary> Writes trace message. </summary>
        public static bool TraceInfo(object inData)
        {
            return TraceInfo(TraceLevel.Info, inData);
        }

        /// <summary> Writes trace message. </summary>
        public static bool TraceFormatInfo(TraceLevel level, string format, params object[] inData)
        {
            // A params call with no arguments passes an empty array, not null, so only an explicit
            // null reaches this throw.
            if(inData == null) throw new ArgumentNullException("inData");

            if ((uint)((int)level) <= currentTraceLevel)
            {
                // catch exceptions to do not throw them to main routine
                try
                {
                    string msg = Funcs.Formatter(format, inData);
                    Trace.TraceInformation(msg);
                }
                catch (Exception)
                {
                    // When formatting or writing fails, the raw format is written instead,
                    // followed by each argument's ToString on its own line. The method still
                    // returns true.
                    StringBuilder errorBuilder = new StringBuilder();
                    foreach (object variable in inData)
                    {
                        errorBuilder.AppendLine(variable.ToString());
                    }
                    Trace.TraceInformation(format + "\r\n" + errorBuilder);
                }
                // True means the level passed, not that formatting succeeded.
                return true;
            }
            return false;
        }

        /// <summary> Writes trace message. </summary>
        public static bool TraceFormatInfo(string format, params object[] inData)
        {
            return TraceFormatInfo(TraceLevel.Info, format, inData);
        }

        /// <summary> Trace error. </summary>
        public static void TraceErrors(Error error)
        {
            // Errors are written at TraceLevel.Info through the object overload, so they appear
            // whenever the current level is at least 3.
            TraceInfo(error);
        }

        /// <summary> Trace error. </summary>
        public static void TraceErrors(IEnumerable<Error> errors)
        {
            if(errors == null) throw new ArgumentNullException("errors");

            foreach (Error error in errors)
            {
                TraceErrors(error);
            }
        }


        internal static bool TraceException<T>(uint level, T exception, ExceptionCounter<T> counter) where T : Exception
        {
            // The exception is written only while both the level passes and the counter is not yet
            // filled. Each traced exception counts once through the counter's ++ operator. The
            // return value tells the caller whether it was traced.
            if(level <= currentTraceLevel && !counter.IsFilled)
            {
                TraceInfo(exception);
                counter++;
                return true;
            }
            return false;
        }
        internal static bool TraceException<T>(TraceLevel level, T exception, ExceptionCounter<T> counter) where T:Exception
        {
            if((uint)((int)level) <= currentTraceLevel && !counter.IsFilled)
            {
                TraceInfo(exception);
                counter++;
                return true;
            }
            return false;
        }
        internal static ExceptionCounter<T> CreateCounter<T>(uint level) where T:Exception
        {
            ExceptionCounter<T> counter = new ExceptionCounter<T>(level);
            return counter;
        }
        /// <summary> Error counter. </summary>
        public int ErrorCounter
        {
            get { return errorCounter; }
            set { errorCounter = value; }
        }

        private int errorCounter;

        private static uint currentTraceLevel = TraceSettings.DefaultTraceLevel;
        private static uint currentAccessErrorLimit = TraceSettings.DefaultAccessErrorLimit;
    }
}

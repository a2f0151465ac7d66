/*
 * Translates between the library's RichTraceLevel and System.Diagnostics.TraceLevel. The mapping
 * loses detail: TraceLevel has no Debug, so Debug becomes Verbose, and converting Debug there and
 * back returns Verbose.
 */
using System.Diagnostics;

namespace EllaVan.CommonHelper.Tracing
{
    public class RichTraceLevelConverter
    {
        /// <summary>
        /// Each named level except Debug has a TraceLevel counterpart of the same name.
        /// </summary>
        public static TraceLevel ToTraceLevel(RichTraceLevel richTraceLevel)
        {
            TraceLevel result;
            switch (richTraceLevel)
            {
                case RichTraceLevel.Off:
                    result = TraceLevel.Off;
                    break;
                case RichTraceLevel.Error:
                    result = TraceLevel.Error;
                    break;
                case RichTraceLevel.Warning:
                    result = TraceLevel.Warning;
                    break;
                case RichTraceLevel.Info:
                    result = TraceLevel.Info;
                    break;
                case RichTraceLevel.Verbose:
                    result = TraceLevel.Verbose;
                    break;
                // Debug and any unlisted value map to the most detailed level, Verbose, so nothing
                // is filtered out.
                case RichTraceLevel.Debug:
                    result = TraceLevel.Verbose;
                    break;
                default:
                    result = TraceLevel.Verbose;
                    break;
            }
            return result;
        }
        public static RichTraceLevel ToRichTraceLevel(TraceLevel level)
        {
            RichTraceLevel result;
            switch (level)
            {
                case TraceLevel.Error:
                    result = RichTraceLevel.Error;
                    break;
                case TraceLevel.Warning:
                    result = RichTraceLevel.Warning;
                    break;
                case TraceLevel.Info:
                    result = RichTraceLevel.Info;
                    break;
                case TraceLevel.Verbose:
                    result = RichTraceLevel.Verbose;
                    break;
                case TraceLevel.Off:
                    result = RichTraceLevel.Off;
                    break;
                // An undefined TraceLevel value maps to Info rather than to the most detailed
                // level.
                default:
                    result = RichTraceLevel.Info;
                    break;
            }
            return result;
        }
    }
}

using System.Diagnostics;

namespace Ellavan.Common.Sit.Tracer
{
    /// <summary>
    /// Writes to the .NET trace, each line marked with the category it was made for.
    /// </summary>
    public sealed class SitTracer : ITracer
    {
        private readonly string categoryName;

        public SitTracer(string categoryName)
        {
            this.categoryName = categoryName;
        }

        public void Error(string message)
        {
            Trace.TraceError(Format(message));
        }

        public void Warning(string message)
        {
            Trace.TraceWarning(Format(message));
        }

        public void Info(string message)
        {
            Trace.TraceInformation(Format(message));
        }

        public void Debug(string message)
        {
            Trace.WriteLine(Format(message), "Debug");
        }

        private string Format(string message)
        {
            return "[" + categoryName + "] " + message;
        }
    }
}

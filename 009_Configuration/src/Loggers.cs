/*
 * Two ITracer implementations that forward messages to System.Diagnostics.Trace at matching
 * severities. TraceTracer is one shared instance reached through GetInstance, and it alone passes
 * Debug messages on, at information level.
 */
using Ellavan.Common.Sit.Tracer;

sealed class SilentTracer : ITracer
{
    readonly SilentTracer Instance = new SilentTracer();
    SilentTracer() { }

    public SilentTracer GetInstance()
    {
        return this.Instance;
    }

    public void Error(string message)
    {
        System.Diagnostics.Trace.TraceError(message);
    }

    public void Warning(string message)
    {
        System.Diagnostics.Trace.TraceWarning(message);
    }

    public void Info(string message)
    {
        System.Diagnostics.Trace.TraceInformation(message);
    }

    public void Debug(string message)
    {
        // tracer is not going to track Debug level
    }
}

sealed class TraceTracer : ITracer
{
    /// <summary>
    /// Static initialization creates the single instance, and the private constructor stops any
    /// other from being made.
    /// </summary>
    static readonly TraceTracer Instance = new TraceTracer();
    TraceTracer() { }

    public static TraceTracer GetInstance()
    {
        return Instance;
    }
    
    public void Error(string message)
    {
        System.Diagnostics.Trace.TraceError(message);
    }

    public void Warning(string message)
    {
        System.Diagnostics.Trace.TraceWarning(message);
    }

    public void Info(string message)
    {
        System.Diagnostics.Trace.TraceInformation(message);
    }

    public void Debug(string message)
    {
        // Trace has no debug-level call, so Debug messages go out as information and cannot be
        // told apart from Info in the trace output.
        System.Diagnostics.Trace.TraceInformation(message);
    }
}

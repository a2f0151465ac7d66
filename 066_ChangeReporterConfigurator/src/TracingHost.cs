/*
 * Writes each handled node's string presentation to the trace at verbose level.
 */
using System.Diagnostics;
using Ellavan.AuditCore;
using PrivaLio;

internal sealed class TracingHost : INodeHandler
{
    public void Handle(IACNode msg)
    {
        TraceHelper.TraceInformation(TraceLevel.Verbose, msg.ToStringPresentation(true));
    }
}

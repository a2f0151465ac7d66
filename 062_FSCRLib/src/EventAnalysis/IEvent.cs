/*
 * Minimal event contract: a numeric id, a success-or-failure result and a timestamp, all settable.
 */
using System;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis
{
    public interface IEvent
    {
        int EventId { get; set; }
        EventType ETValue { get; set; }
        DateTime Time { get; set; }
    }
}

/*
 * Extends the base event with per-object access details: handle, requested and used masks as ints,
 * object type and name, close time, account, logon session and client origin. ValidObjectType lets
 * an implementer decide whether a record's object type is accepted.
 */
using System;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.TaskInfo;
using FSCRLib.Impl;

namespace FSCRLib.EventAnalysis
{
    public interface IOAEvent : IEvent
    {
        long HandleId { get; set; }
        int RequestedMask { get; set; }
        int UsedMask { get; set; }
        string ObjectType { get; set; }
        string ObjectName { get; set; }
         DateTime Closed { get; set; }
        string User { get; set; }
        string Domain { get; set;}
        long LogonId { get; set;}
        string Workstation { get;set;}
        string SourceAddress { get; set;}
        string SourcePort { get; set;}
        string ProcessPath { get; set;}
        bool ValidObjectType();
    }
}

/*
 * Chooses, per event id, which strParts keys hold the target, caller, member SID, renamed names,
 * target SID and UAC difference. It also reads the last two into TargetSid and UacDifferenceValue.
 * The three blocks in SetKeys cover disjoint ids, so at most one of them assigns. Ids outside them
 * leave every key unset, and their properties stay null. A static LugValidator shared by all
 * instances lists the accepted Security log events.
 */
using SCMLib.EventAnalysis.Events;
using SCMLib.Impl;
using System;

namespace SCMLib.EventAnalysis.AuditTypes.LUG
{
public class EventfirstLugEvent : BaseLugEvent
{
    public EventfirstLugEvent(ParsedEventBase peb)
        : base(peb)
    {
    }

    protected static EventValidator validator = new LugValidator();
    protected string _uacDifferenceKey;
    protected string _passwordLastSetKey;
    protected string _targetSidKey;
    public string UacDifferenceValue { get; protected set; }
    public string TargetSid { get; protected set; }

    /// <summary>
    /// Hides the base Validator and returns the shared static instance.
    /// </summary>
    public new static EventValidator Validator => validator;

    protected override void SetKeys()
    {
        switch (EventId)
        {
            case 4720:
                _targetUserKey = "%%1792";
                _targetDomainKey = "%%1793";
                _callerUserKey = "%%1914";
                _callerDomainKey = "%%1803";
                _uacDifferenceKey = "%%1843";
                break;
            case 4722:
                _targetUserKey = "%%1792";
                _targetDomainKey = "%%1793";
                _callerUserKey = "%%1914";
                _callerDomainKey = "%%1803";
                // 4722 and 4725 have no UAC key; each gets one fixed token that AnalyzedLugEvent
                // looks up in its table.
                UacDifferenceValue = "%%2089";
                break;
            case 4725:
                _targetUserKey = "%%1792";
                _targetDomainKey = "%%1793";
                _callerUserKey = "%%1914";
                _callerDomainKey = "%%1803";
                UacDifferenceValue = "%%2088";
                break;
            case 4740:
            case 4767:
            case 4724:
            case 4723:
                _targetUserKey = "%%1792";
                _targetDomainKey = "%%1793";
                _callerUserKey = "%%1914";
                _callerDomainKey = "%%1803";
                break;
            case 4726:
                _targetUserKey = "%%1792";
                _targetDomainKey = "%%1793";
                _targetSidKey = "%%1801";
                _callerUserKey = "%%1914";
                _callerDomainKey = "%%1803";
                break;
            case 4738:
                // 4738 uses its own layout, so the same key strings select different fields than
                // for 4720.
                _targetUserKey = "%%1793";
                _targetDomainKey = "%%1801";
                _callerUserKey = "%%1803";
                _callerDomainKey = "%%1142";
                _passwordLastSetKey = "%%1794";
                _uacDifferenceKey = "%%1797";
                break;
        }

        switch (EventId)
        {
            case 4735:
            case 4734:
            case 4731:
                _targetUserKey = "%%1792";
                _targetDomainKey = "%%1793";
                _callerUserKey = "%%1914";
                _callerDomainKey = "%%1803";
                break;
            case 4732:
            case 4733:
                // Only 4732 and 4733 set a member SID key.
                _memberSidKey = "%%1793";
                _targetUserKey = "%%1801";
                _targetDomainKey = "%%1800";
                _callerUserKey = "%%1142";
                _callerDomainKey = "%%1108";
                break;
        }

        if (EventId == 4781)
        {
            _oldUserNameKey = "%%1792";
            _newUserNameKey = "%%1793";
            // Target and NewUserName read the same key, so Target holds the new name.
            _targetUserKey = "%%1793";
            _callerUserKey = "%%1803";
            _callerDomainKey = "%%1142";
        }
    }

    protected virtual void InitTargetSid()
    {
        if (!string.IsNullOrEmpty(_targetSidKey))
        {
            // SetKeys sets _targetSidKey for 4726 alone.
            strParts.TryGetValue(_targetSidKey, out var value);
            TargetSid = Funcs.UnescapeString(value);
        }
    }

    protected virtual void InitUacValues()
    {
        // Reads the UAC string only when the key is set, the value is found and non-empty, and the
        // value is not "%%1793". Otherwise UacDifferenceValue keeps any value SetKeys gave it.
        if (!string.IsNullOrEmpty(_uacDifferenceKey) && strParts.TryGetValue(_uacDifferenceKey, out var value) && !string.IsNullOrEmpty(value) && value != "%%1793")
        {
            // Replace works on substrings, so every "%%8193" in the unescaped string becomes
            // "%%2082".
            UacDifferenceValue = Funcs.UnescapeString(value).Replace("%%8193", "%%2082");
        }
    }

    private sealed class LugValidator : EventValidator
    {
        public LugValidator()
        {
            // Clearing first drops whatever the base constructor added, so only the listed ids are
            // accepted, each bound to the Security log.
            ValidEvents.Clear();
            // The valid ids come from the collector's account management filter, so ids handled
            // here must also appear there.
            foreach (int eventId in Impl.NewEventLogCollector.EventFilterHelper.Security["1. Account management"])
            {
                ValidEvents.Add(new QualifiedEvent(eventId, "Security"));
            }
        }
    }
}
}

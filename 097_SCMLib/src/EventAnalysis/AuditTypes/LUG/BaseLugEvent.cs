/*
 * Fills the target, domain, member SID and renamed-user properties by looking up strParts with
 * per-event key fields, unescaping each value it reads. The constructor runs all Init methods
 * after the base constructor. SetLine reruns the target-side ones after the base has taken the new
 * line. An Init method whose key is null or empty leaves its property as it was, so the keys a
 * subclass sets decide which fields apply.
 */
using SCMLib.EventAnalysis.Events;

namespace SCMLib.EventAnalysis.AuditTypes.LUG
{
public abstract class BaseLugEvent : ParsedEventBase
{
    protected BaseLugEvent(ParsedEventBase peb)
        : base(peb)
    {
        InitUser();
        InitDomain();
        InitTargetUser();
        InitTargetDomain();
        InitMemberSid();
        InitRenamedUser();
    }

    protected string _targetUserKey;
    protected string _targetDomainKey;
    protected string _callerUserKey;
    protected string _callerDomainKey;
    protected string _memberSidKey;
    protected string _newUserNameKey;
    protected string _oldUserNameKey;
    public       string Target                { get; protected set; }
    public       string TargetDomain          { get; protected set; }
    public       string MemberSid             { get; protected set; }
    public string NewUserName { get; protected set; }

    public string OldUserName { get; protected set; }


    /// <summary>
    /// Unlike the constructor, this does not rerun InitUser or InitDomain.
    /// </summary>
    public override void SetLine(string line)
    {
        base.SetLine(line);

        InitTargetUser();
        InitTargetDomain();
        InitMemberSid();
        InitRenamedUser();
    }

    /// <summary>
    /// When a caller domain key is set, the lookup result replaces what base.InitDomain stored;
    /// with no key the base value stands.
    /// </summary>
    protected override void InitDomain()
    {
        base.InitDomain();

        if (!string.IsNullOrEmpty(_callerDomainKey))
        {
            strParts.TryGetValue(_callerDomainKey, out domain);
        }
    }

    protected override void InitUser()
    {
        base.InitUser();

        if (!string.IsNullOrEmpty(_callerUserKey))
        {
            strParts.TryGetValue(_callerUserKey, out user);
            // Only the value read through the caller key is unescaped here.
            user = Funcs.UnescapeString(user);
        }
    }

    protected virtual void InitTargetUser()
    {
        if (!string.IsNullOrEmpty(_targetUserKey))
        {
            strParts.TryGetValue(_targetUserKey, out var value);
            Target = Funcs.UnescapeString(value);
        }
    }

    protected virtual void InitTargetDomain()
    {
        if (!string.IsNullOrEmpty(_targetDomainKey))
        {
            strParts.TryGetValue(_targetDomainKey, out var value);
            TargetDomain = Funcs.UnescapeString(value);
        }
    }

    protected virtual void InitMemberSid()
    {
        if (!string.IsNullOrEmpty(_memberSidKey))
        {
            strParts.TryGetValue(_memberSidKey, out var value);
            MemberSid = Funcs.UnescapeString(value);
        }
    }

    protected virtual void InitRenamedUser()
    {
        if (!string.IsNullOrEmpty(_newUserNameKey))
        {
            strParts.TryGetValue(_newUserNameKey, out var value);
            NewUserName = Funcs.UnescapeString(value);
        }

        if (!string.IsNullOrEmpty(_oldUserNameKey))
        {
            strParts.TryGetValue(_oldUserNameKey, out var value2);
            OldUserName = Funcs.UnescapeString(value2);
        }
    }
}
}

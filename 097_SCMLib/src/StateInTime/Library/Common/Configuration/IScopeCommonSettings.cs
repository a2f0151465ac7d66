/*
 * Read-only name and type strings that each scope's settings share.
 */
namespace SCMLib.StateInTime.Library.Common.Configuration
{
    public interface IScopeCommonSettings
    {
        string Name { get; }
        string Type { get; }
    }
}

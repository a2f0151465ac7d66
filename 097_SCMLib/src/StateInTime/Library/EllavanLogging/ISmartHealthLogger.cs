/*
 * Logs errors and warnings for a given scope and can reset that scope's status.
 */
namespace SCMLib.StateInTime.Library.EllavanLogging
{
    public interface ISmartHealthLogger
    {
        void LogError(string error, IScopeInfo scopeInfo);
        void LogWarning(string warning, IScopeInfo scopeInfo);
        void ResetStatus(IScopeInfo scopeInfo);
    }
}

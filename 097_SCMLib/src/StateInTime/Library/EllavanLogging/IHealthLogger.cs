/*
 * Logs health errors and warnings either in general or against a container given by its string id.
 */
namespace SCMLib.StateInTime.Library.EllavanLogging
{
    public interface IHealthLogger
    {
        void LogCommonError(string errorMessage);
        void LogCommonWarning(string errorMessage);
        void LogContainerError(string errorMessage, string containerId);
        void LogContainerWarning(string errorMessage, string containerId);
    }
}

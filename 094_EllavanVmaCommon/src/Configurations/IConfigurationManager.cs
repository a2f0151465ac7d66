namespace Ellavan.Vma.Common.Configurations
{
    /// <summary>
    /// Reads a collection task's settings from the configuration server. Written from its
    /// callers (016 asks it for the task settings).
    /// </summary>
    public interface IConfigurationManager
    {
        TaskInfo GetConfiguration(string managedObjectGuid, string itemId, bool isSit);
    }
}

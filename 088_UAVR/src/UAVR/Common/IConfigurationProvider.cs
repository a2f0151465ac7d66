namespace UAVR.Common
{
    /// <summary>
    /// Builds the current configuration from where it is kept.
    /// </summary>
    public interface IConfigurationProvider<T>
    {
        T GetActualConfiguration();
    }
}

namespace UAVR.Common
{
    /// <summary>
    /// Base of the log4net set-ups; each component sets its own context properties.
    /// </summary>
    public abstract class LogConfigurator
    {
        public abstract void SpecificConfigure();
    }
}

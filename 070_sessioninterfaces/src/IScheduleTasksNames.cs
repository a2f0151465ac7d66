namespace sessioninterfaces
{
    /// <summary>
    /// The parts used to build and recognise scheduled task names for one provider.
    /// </summary>
    public interface IScheduleTasksNames
    {
        string MiddlePart { get; }
        string OldTaskName { get; }
        string LongTaskNameSuffix { get; }
        ProviderParameterStyle providerParameterStyle { get; }
        eSessionProvider providerEnum { get; }


    }
}

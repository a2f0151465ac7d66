namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// The kinds of details a change record carries.
    /// </summary>
    public enum ScDetailsTypes
    {
        PropertyChange,
        DynamicPropertyChange,
        PropertyName,
        PropertyMultipleChange,
        AttemptPropertyChange,
        PropertyNameValue,
        PropertyModify,
        PropertyAdd,
        PropertyRemove,
        PropertyNameAdded,
        SessionPropertyModify,
        ContainerAdded,
        ContainerRemoved,
        SubjectCorrelDetail,
        EventLogAction
    }
}

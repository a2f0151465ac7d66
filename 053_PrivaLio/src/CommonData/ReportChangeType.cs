namespace PrivaLio.CommonData.Common
{
    /// <summary>
    /// Chooses the wording of a change detail in a report.
    /// </summary>
    [System.Serializable]
    public enum ReportChangeType
    {
        Default = 0,
        SetTo = 1,
        Is = 2
    }
}

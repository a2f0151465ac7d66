namespace Ellavan.ALE.DomainModel.Examining.Reasons
{
    /// <summary>
    /// The lower the value, the more severe the problem. The examiners name the three levels in
    /// three ways; the names of one level share its value.
    /// </summary>
    public enum ProblemSeverity
    {
        High = 0,

        Medium = 1,

        Low = 2,

        Error = High,

        Severe = High,

        Warning = Medium,

        Mild = Medium,

        Information = Low,

        Info = Low
    }
}

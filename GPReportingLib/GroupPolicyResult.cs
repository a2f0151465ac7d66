namespace GPReportingLib
{
    public enum GroupPolicyGenerationResult
    {
        Succeeded,
        Failed
    }

    /// <summary>
    /// The outcome for one Group Policy object.
    /// </summary>
    public sealed class GroupPolicyResult
    {
        public string Name { get; set; }

        public string Id { get; set; }

        public GroupPolicyGenerationResult Result { get; set; }

        public string Error { get; set; }
    }
}

namespace GPReportingLib
{
    /// <summary>
    /// Writes the report of one Group Policy object into a file.
    /// </summary>
    public interface IGroupPolicyReportGenerator
    {
        void Save(string gpoId, string dcRole, string domainController, string filePath);
    }
}

namespace SCMLib.RiskAssessment
{
    /// <summary>
    /// How the upload of a risk assessment result ended.
    /// </summary>
    public enum UploadStatus
    {
        Failed,
        Ignored,
        NotUploaded,
        Uploaded
    }
}

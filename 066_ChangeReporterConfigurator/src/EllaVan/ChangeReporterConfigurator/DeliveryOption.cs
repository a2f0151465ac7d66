namespace EllaVan.ChangeReporterConfigurator
{
    /// <summary>
    /// Where a generated report is delivered.
    /// </summary>
    public enum DeliveryOption
    {
        AttachToEmail,
        UploadToFileServer,
        UploadToSharePoint,
        // Mailed in a batch of its own, after the regular subscriptions.
        Urgent
    };
}

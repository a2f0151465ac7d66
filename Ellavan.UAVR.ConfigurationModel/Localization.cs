namespace Ellavan.UAVR.ConfigurationModel
{
    /// <summary>
    /// Texts of the configuration model's messages.
    /// </summary>
    public static class Localization
    {
        public static string SessionArchiveUri_cannot_be_empty => "The session archive URI cannot be empty.";
    }
}

namespace Ellavan.Spa.Common.Core.License
{
    /// <summary>
    /// The state of a product's licence as the services report it.
    /// </summary>
    public class LicenseData
    {
        public bool IsExpired { get; set; }

        public bool IsUnavailable { get; set; }

        public long DaysLeft { get; set; }

        public bool IsOutOfComplience { get; set; }

        public string LicenseType { get; set; }

        public bool IsRiskAssessmentEnabled { get; set; }
    }

    public interface ILicenseManager
    {
        LicenseData GetLicense();
    }
}

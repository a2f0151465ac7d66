namespace Ellavan.IUT.Library.License
{
    /// <summary>
    /// Read-only license state. Expired, IsEvaluation, IsFreeware and IsUnavailable are separate
    /// flags, and DaysLeft gives the number of days before expiry.
    /// </summary>
    public interface ILicenseManager
    {
        /// <summary>
        /// is license expired
        /// </summary>
        bool Expired { get; }
        /// <summary>
        /// Gets value indicating if 
        /// there is an evaluation license.
        /// </summary>
        bool IsEvaluation { get; }

        /// <summary>
        /// Gets value indicating if 
        /// there is a freeware license.
        /// </summary>
        bool IsFreeware { get; }

        /// <summary>
        /// Gets value indicating if license is 
        /// unavailable (dongle is not connected
        /// for hardware licensed product).
        /// </summary>
        bool IsUnavailable { get; }

        /// <summary>
        /// Gets days until license expiration.
        /// </summary>
        int DaysLeft { get; }
    }
}

using System;

namespace Ellavan.Vma.Common
{
    /// <summary>
    /// The collector's licence as read from the licence store. Written from its callers.
    /// </summary>
    public interface ILicense
    {
        bool IsExpired { get; }

        bool IsFreeware { get; }

        bool IsUnavailable { get; }

        bool IsEvaluation { get; }

        bool IsOutOfCompliance { get; }

        string LicenseType { get; }

        TimeSpan? DaysLeft { get; }
    }
}

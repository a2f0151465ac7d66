namespace ELMLib.License
{
    public interface ILicenseManager
    {
        bool IsEvaluation { get; }

        bool IsExpired { get; }

        bool IsFreeware { get; }

        bool IsUnavailable { get; }

        bool IsOutOfCompliance { get; }

        int DaysLeft { get; }
    }
}

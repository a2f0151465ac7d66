using System.Globalization;
using System.Resources;

internal sealed partial class SuspiciousLogonExaminer
{
    private static readonly ResourceManager Strings =
        new ResourceManager("Ellavan.ALE.Examiners.HumanFactor.SuspiciousLogonExaminer", typeof(SuspiciousLogonExaminer).Assembly);

    /// <summary>
    /// The text under the key in SuspiciousLogonExaminer.resx, in the current UI culture.
    /// </summary>
    private static string ResolveLocalized(string key)
    {
        return Strings.GetString(key, CultureInfo.CurrentUICulture);
    }
}

using System;
using System.Globalization;

namespace Ellavan.ADA.Common
{
    /// <summary>Helpers the agent and its wizards share.</summary>
    public static class Shared_Methods
    {
        /// <summary>The product's settings key under HKLM (as the providers' keys, 070).</summary>
        public const string ProductRegistryKey = @"SOFTWARE\Ellavan\ADCR";

        /// <summary>A time in the user's regional date and time format.</summary>
        public static string GetDateTimeStringRegional(DateTime time)
        {
            return time.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern, CultureInfo.CurrentCulture);
        }

        /// <summary>True when the product's TraceLevel value is set and not zero.</summary>
        public static bool GetTraceLevelFromReg()
        {
            return sessioninterfaces.Shared_Methods.GetTraceLevelFromReg(sessioninterfaces.eSessionProvider.espADCR);
        }
    }
}

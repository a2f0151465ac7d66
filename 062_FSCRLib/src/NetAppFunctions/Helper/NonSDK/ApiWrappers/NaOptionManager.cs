/*
 * Reads and writes storage system options by name. Every getter goes through GetExactOption, which
 * sends an option-get request. The getter then calls CheckStatus on the result and converts the
 * returned text to the wanted type. SetOption sends option-set and returns its result without
 * calling CheckStatus, so checking it is left to the caller.
 */
using System;
using System.Globalization;
using global::FSCRLib.NetAppFunctions.Helper.NonSdk.XmlApi;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers
{
    public class NaOptionManager : BaseWrapper
    {
        private OptionGetResult GetExactOption(String option)
        {
            OptionMessage msg = new OptionMessage(option);
            return new OptionResultMessage(this.Connection.WriteRequest(msg)).OptionGetResult;
        }

        public const String OptionOn = "on";
        public const String OptionOff = "off";
        public static string ConvertBoolean(bool optionValue)
        {
            // Produces the on/off strings that the single-argument GetBooleanOption compares
            // against.
            return optionValue ? OptionOn : OptionOff;
        }

        public OptionSetResult SetOption(String option, String value)
        {
            OptionMessage msg = new OptionMessage(option, value);
            return new OptionResultMessage(this.Connection.WriteRequest(msg)).OptionSetResult;
        }

        public Int32 GetInt32Option(String option)
        {
            OptionGetResult result = GetExactOption(option);
            result.CheckStatus();
            // The invariant culture keeps parsing independent of the local number format.
            return Int32.Parse(result.Value, CultureInfo.InvariantCulture);
        }

        public Int64 GetInt64Option(String option)
        {
            OptionGetResult result = GetExactOption(option);
            result.CheckStatus();
            return Int64.Parse(result.Value, CultureInfo.InvariantCulture);
        }

        public String GetStringOption(String option)
        {
            OptionGetResult result = GetExactOption(option);
            result.CheckStatus();
            return result.Value;
        }

        public Boolean GetBooleanOption(String option)
        {
            OptionGetResult result = GetExactOption(option);
            result.CheckStatus();
            // Ordinal, case-sensitive comparison: only the exact text on gives true, so ON or yes
            // give false.
            return result.Value == "on";
        }

        public Boolean GetBooleanOption(String option, String value)
        {
            OptionGetResult result = GetExactOption(option);
            result.CheckStatus();
            // Same comparison, but the caller supplies the expected text for options whose true
            // value is not on.
            return result.Value == value;
        }
    }
}

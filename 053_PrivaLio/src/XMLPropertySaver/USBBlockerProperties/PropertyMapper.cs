/*
 * Translates each of three Properties values into the string that R.S returns for its name, for
 * callers that need a text form.
 */
namespace PrivaLio.XMLPropertySaver.USBBlockerProperties
{
    public static class PropertyMapper
    {
        public static string GetProperty(Properties property)
        {
            switch (property)
            {
                case Properties.HasBlockedDevices:
                    return R.S("HasBlockedDevices");

                case Properties.State:
                    return R.S("State");

                case Properties.AdditionalInfo:
                    return R.S("AdditionalInfo");
            }

            // Any other Properties value falls through to here and gets an empty string rather
            // than an exception.
            return string.Empty;
        }
    }
}

namespace PrivaLio
{
    /// <summary>
    /// Window helpers of the product's forms.
    /// </summary>
    public static class Form_Utils
    {
        /// <summary>
        /// Whether a form is to stay on top: as its caller asks.
        /// </summary>
        public static bool TopMostDefine(bool topMost)
        {
            return topMost;
        }
    }

    /// <summary>
    /// Report creation of the event log manager: in quiet mode no progress window is shown.
    /// </summary>
    public static class ELM_reporting
    {
        public static bool Quiet_mode_Reporting;
    }
}

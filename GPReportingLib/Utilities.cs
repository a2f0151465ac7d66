namespace GPReportingLib
{
    public static class Utilities
    {
        /// <summary>
        /// Splits the domain argument, "domain" or "domain:role", into the domain's name and the DC
        /// role text handed on to the report generator (empty when none is given).
        /// </summary>
        public static void GetDomainParameters(string strDomainArgument, ref string strDomain, ref string strDCRole)
        {
            int separator = strDomainArgument.IndexOf(':');
            strDomain = separator < 0 ? strDomainArgument : strDomainArgument.Substring(0, separator);
            strDCRole = separator < 0 ? string.Empty : strDomainArgument.Substring(separator + 1);
        }
    }
}

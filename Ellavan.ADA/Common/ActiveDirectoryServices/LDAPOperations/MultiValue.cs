using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ADA.Common.ActiveDirectoryServices.LDAPOperations
{
    /// <summary>The values of a multi-valued attribute kept as one text.</summary>
    public static class MultiValue
    {
        /// <summary>The values between the delimiters, trimmed, empty ones dropped.</summary>
        public static List<string> SplitMultiValue(string value, string delimiter)
        {
            return value.Split(new[] { delimiter }, StringSplitOptions.None).Select(v => v.Trim()).Where(v => v.Length > 0).ToList();
        }
    }
}

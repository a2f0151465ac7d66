using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Deployment.WindowsInstaller;

namespace Ellavan.Common.PrivaLio
{
    public class LicenseOperator
    {
        public class CheckCollector
        {
            /// <summary>
            /// The collector's product code, e.g. "FSCR".
            /// </summary>
            public string Suffix { get; set; }
        }

        public static List<CheckCollector> GetCollectorsLicenseCheckInfo(string[] suffixes)
        {
            return suffixes.Select(suffix => new CheckCollector { Suffix = suffix }).ToList();
        }

        /// <summary>
        /// Returns 0 when at least one collector's licence is valid, 1 when none is.
        /// </summary>
        public static int CheckLicenses(List<CheckCollector> collectors, Session session)
        {
            foreach (CheckCollector collector in collectors)
            {
                try
                {
                    // No UI: the installer shows the result itself.
                    bool valid = new global::PrivaLio.LicenseHelper(collector.Suffix, collector.Suffix, new[] { collector.Suffix }, false, true).CheckLicense();
                    session.Log("License of {0} valid: {1}", collector.Suffix, valid);
                    if (valid)
                        return 0;
                }
                catch (Exception e)
                {
                    session.Log("License of {0} could not be checked: {1}", collector.Suffix, e.GetBaseException().Message);
                }
            }
            return 1;
        }
    }
}

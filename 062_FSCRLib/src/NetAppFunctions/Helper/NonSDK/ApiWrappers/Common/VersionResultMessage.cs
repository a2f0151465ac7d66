/*
 * Turns a system-get-version reply into an NaVersion, reading each field from the result element
 * after calling CheckStatus.
 */
using System;
using System.Xml;
using global::FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Constants.Common;
using ElementNames = global::FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Constants.Common.ElementNames;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk.ApiWrappers.Common
{
    internal class VersionResultMessage : ResultMessage
    {
        public NaVersion Version
        {
            get {
                this.Result.CheckStatus();
                NaVersion version = new NaVersion();
                // The build timestamp, the clustered flag and the version tuple are optional and
                // keep their defaults when absent. The version string has no such check and is
                // always read.
                if (this.ResultElement[ElementNames.BuildTimestamp] != null)
                {
                    version.BuildTimestamp = Int32.Parse(this.ResultElement[ElementNames.BuildTimestamp].InnerText);
                }
                if (this.ResultElement[ElementNames.Clustered] != null)
                {
                    // Boolean.Parse accepts only true or false, ignoring case and surrounding
                    // spaces.
                    version.IsClustered = Boolean.Parse(this.ResultElement[ElementNames.Clustered].InnerText);
                }
                version.Version = this.ResultElement[ElementNames.Version].InnerText;
                if (this.ResultElement[ElementNames.VersionTuple] != null)
                {
                    XmlNode versionFullNode = this.ResultElement[ElementNames.VersionTuple][ElementNames.VersionFull];
                    // The three parts map to Version(major, minor, build). For example, generation
                    // 9, major 8 and minor 0 give 9.8.0.
                    version.VersionDigit = new Version(
                        Int32.Parse(versionFullNode[ElementNames.VersionGeneration].InnerText),
                        Int32.Parse(versionFullNode[ElementNames.VersionMajor].InnerText),
                        Int32.Parse(versionFullNode[ElementNames.VersionMinor].InnerText)
                        );
                }
                return version;
            }
        }
    }
}

/*
 * Holds the extra settings of a Windows file server source that sits on an Isilon system: a system
 * zone URL, a server zone name and a share log path. These are plain settable properties kept
 * beside whatever the base class stores. IsilonInfoString reads the three properties and builds a
 * readable summary from whichever ones are set, so callers set the properties before asking for
 * the text.
 */
using System;
using System.Text;

using sessioninterfaces.Core;

namespace sessioninterfaces.ComputerCollectionTypes
{
    [Serializable]
    public class IsilonFileServerSource : WindowsFileServerSource
    {
        #region Variables
        private string systemZoneURL;
        private string serverZoneName;
        /// <summary>
        /// Starts as an empty string, while the two zone fields start as null. IsilonInfoString
        /// treats null and empty alike, so both mean "not set".
        /// </summary>
        private string shareLogPath = string.Empty;
        #endregion Variables

        #region Constructors

        /// <summary>
        /// Basic Constructor
        /// </summary>
        public IsilonFileServerSource()
        {
        }

        /// <summary>
        /// Conversion Constructor
        /// </summary>
        /// <param name="wfss"></param>
        public IsilonFileServerSource(WindowsFileServerSource wfss) : base(wfss)
        {
        }

        /// <summary>
        /// Simple Constructor
        /// </summary>
        /// <param name="serverName"></param>
        /// <param name="uncPath"></param>
        public IsilonFileServerSource(string serverName, string uncPath) : base(serverName, uncPath)
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="ifss"></param>
        public IsilonFileServerSource(IsilonFileServerSource ifss) : base(ifss)
        {
        }
        #endregion  Constructors

        #region Properties
        public string ShareLogPath
        {
            get { return shareLogPath; }
            set { shareLogPath = value; }
        }
        public string SystemZoneURL
        {
            get { return systemZoneURL; }
            set { systemZoneURL = value; }
        }
        public string ServerZoneName
        {
            get { return serverZoneName; }
            set { serverZoneName = value; }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Generate string that contains information of Isilon system.
        /// </summary>
        /// <returns>String contains Isilon system Zone URL and Server Zone Name.</returns>
        public string IsilonInfoString()
        {
            // Each of the three sections below is added only when its property is neither null nor
            // empty, and each begins with a blank line. With nothing set, the result is an empty
            // string. For ServerZoneName "Z1" alone, the text is a blank line, then "Isilon path
            // type is UNC", then "Server Zone Name: 'Z1'", each ended by Environment.NewLine.
            StringBuilder ret = new StringBuilder();
                    
                    if (!string.IsNullOrEmpty(ServerZoneName))
                    {
                        ret.AppendLine();
                        ret.AppendLine("Isilon path type is UNC");

                        ret.AppendFormat("Server Zone Name: '{0}'", ServerZoneName);
                        ret.AppendLine();
                    }

                    if (!string.IsNullOrEmpty(SystemZoneURL))
                    {
                        ret.AppendLine();
                        ret.AppendLine("File server was updated to Isilon");

                        ret.AppendFormat("Server Zone Name: '{0}'", SystemZoneURL);
                        ret.AppendLine();
                    }

                // The log section writes its path by string concatenation rather than a format
                // string, on its own line after the heading line.
                if (!string.IsNullOrEmpty(ShareLogPath))
                {
                    ret.AppendLine();
                    ret.AppendLine("File share can log file activities");
                    ret.AppendLine("Log file path: " + ShareLogPath);
                }

            return ret.ToString();
        }

        #endregion Public Methods
    }
}

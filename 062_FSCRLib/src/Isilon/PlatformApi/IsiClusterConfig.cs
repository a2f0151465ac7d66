using System;
using FSCRLib.Common;

namespace FSCRLib.Isilon.PlatformApi
{
    /// <summary>
    /// Describes cluster configuration.
    /// </summary>
    public class IsiClusterConfig
    {
        #region Nested types
        /// <summary>
        /// Represents Isilon OneFS version.
        /// </summary>
        public class OneFsVersion
        {
            private string build;
            private string release;
            private string revision;
            private string type;
            private string version;

            /// <summary>
            /// Gets or sets OneFS build.
            /// </summary>
            public string Build
            {
                get
                {
                    return build;
                }
                set
                {
                    build = value;
                }
            }

            /// <summary>
            /// Gets or sets OneFS release.
            /// </summary>
            public string Release
            {
                get
                {
                    return release;
                }
                set
                {
                    release = value;
                }
            }

            /// <summary>
            /// Gets or sets OneFS revision.
            /// </summary>
            public string Revision
            {
                get
                {
                    return revision;
                }
                set
                {
                    revision = value;
                }
            }

            /// <summary>
            /// Gets or sets OneFS type.
            /// </summary>
            public string Type
            {
                get
                {
                    return type;
                }
                set
                {
                    type = value;
                }
            }

            /// <summary>
            /// Gets or sets OneFS version.
            /// </summary>
            public string Version
            {
                get
                {
                    return version;
                }
                set
                {
                    version = value;
                }
            }

            /// <summary>
            /// Gets OneFS version as an instance of the <see cref="System.Version"/> class.
            /// </summary>
            public Version ParsedVersion
            {
                get
                {
                    // Release must look like "v8.0.1" or "8.0.1" with two to four numeric parts. A
                    // leading 'v' is stripped, while any other text, or a null Release, makes this
                    // throw. A new Version is built on every read.
                    return new Version(Release.TrimStart(new char[] {'v'}));
                }
            }
        }
        #endregion

        private string description;
        private string name;
        private OneFsVersion version;
        private string guid;
        private int localDevId;
        /// <summary>
        /// Gets or sets cluster description.
        /// </summary>
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        /// <summary>
        /// Gets or sets cluster name.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        /// <summary>
        /// Gets or sets OneFS version.
        /// </summary>
        public OneFsVersion Version
        {
            get
            {
                return version;
            }
            set
            {
                version = value;
            }
        }

        /// <summary>
        /// Gets or sets cluster GUID.
        /// </summary>
        public string Guid
        {
            get
            {
                return guid;
            }
            set
            {
                guid = value;
            }
        }

        /// <summary>
        /// Gets or sets Local cluster ID.
        /// </summary>
        public int LocalDevId
        {
            get
            {
                return localDevId;
            }
            set
            {
                localDevId = value;
            }
        }        
    }
}

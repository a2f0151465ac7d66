using System;

namespace Ellavan.Spa.Common
{
    /// <summary>
    /// Keeps the version of a versioned object. Serialized objects carry it as text, so text that
    /// is empty or no version reads back as no version (null) rather than failing the read.
    /// </summary>
    public class VersionHolder
    {
        private Version version;

        public VersionHolder()
            : this((Version)null)
        {
        }

        public VersionHolder(Version version)
        {
            this.version = version;
        }

        public VersionHolder(VersionHolder other)
        {
            if (other == null)
                throw new ArgumentNullException("other");

            this.version = other.version;
        }

        /// <summary>
        /// The version as text ("2.0"), or null when there is none.
        /// </summary>
        public string Text
        {
            get { return this.version == null ? null : this.version.ToString(); }

            set
            {
                Version parsed;
                this.version = Version.TryParse(value, out parsed) ? parsed : null;
            }
        }

        public Version GetVersionNumber()
        {
            return this.version;
        }
    }
}

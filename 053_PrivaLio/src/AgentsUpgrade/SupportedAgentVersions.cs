using System;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace PrivaLio.AgentsUpgrade
{
    /// <summary>
    /// Represents range of supported versions. MinVersion and MaxVersion indicates the minimum and maximum values constraints.
    /// </summary>
    public class AgentVersionRange
    {
        /// <summary>
        /// Gets or sets the minimum version of the Agents that can be upgraded to current server version.
        /// </summary>
        [XmlIgnore]
        public Version MinVersion { get; set; }
        /// <summary>
        /// Gets or sets the maximum version of the Agents that can be upgraded to current server version.
        /// </summary>
        [XmlIgnore]
        public Version MaxVersion { get; set; }

        /// <summary>
        /// Gets or sets the version of the minimum version of the Agents that can be upgraded to current server version.
        /// </summary>
        [XmlElement("MinVersion")]
        public String MinVersionString
        {
            // This string form is what XML serialization writes; a null version is written as an
            // empty element.
            get
            {
                if (MinVersion == null)
                    return String.Empty;
                return MinVersion.ToString();
            }
            set
            {
                // A null or empty value leaves MinVersion unchanged. Otherwise the text must parse
                // as a Version, for example "5.2.1" gives 5.2.1, and malformed text throws.
                if (!String.IsNullOrEmpty(value))
                    MinVersion = new Version(value);
            }
        }

        /// <summary>
        /// Gets or sets the version of the maximum version of the Agents that can be upgraded to current server version.
        /// </summary>
        [XmlElement("MaxVersion")]
        public String MaxVersionString
        {
            get
            {
                if (MaxVersion == null)
                    return String.Empty;
                return MaxVersion.ToString();
            }
            set
            {
                // Same rule as MinVersionString: empty input is ignored, and malformed text throws
                // from the Version constructor.
                if (!String.IsNullOrEmpty(value))
                    MaxVersion = new Version(value);
            }
        }
    }

    /// <summary>
    /// Class that stores supported agent versions range.
    /// </summary>
    public class SupportedAgentVersions
    {
        /// <summary>
        /// The collection is exposed without a setter; XmlSerializer fills it through the getter by
        /// adding items.
        /// </summary>
        private readonly Collection<AgentVersionRange> versions;

        /// <summary>
        /// initializes a new instance of the <see cref="PrivaLio.AgentsUpgrade.SupportedAgentVersions"/> class
        /// </summary>
        public SupportedAgentVersions()
        {
            // Starts empty, so a deserialized document with no ranges yields an empty collection,
            // never null.
            this.versions = new Collection<AgentVersionRange>();
        }

        /// <summary>
        /// gets version ranges
        /// </summary>
        public Collection<AgentVersionRange> Versions
        {
            get { return this.versions; }
        }
    }
}

namespace SCMLib.AuditConfigurator
{
    using System;
    using System.Collections.Generic;

    using SCMLib.AuditConfigurator;

    /// <summary>
    /// The configuration list.
    /// </summary>
    [Serializable]
    internal class ConfigurationList
    {
        /// <summary>
        /// The ets.
        /// </summary>
        private bool ets;

        /// <summary>
        /// The audit settings.
        /// </summary>
        private List<AuditState> auditSettings = new List<AuditState>();

        /// <summary>
        /// The log settings.
        /// </summary>
        private List<LogInfo> logSettings = new List<LogInfo>();

        /// <summary>
        /// Gets or sets the audit settings.
        /// </summary>
        public ICollection<AuditState> AuditSettings
        {
            get
            {
                // Field initializers do not run during deserialization, so the field may be null.
                // It is recreated on first read.
                if (this.auditSettings == null)
                {
                    this.auditSettings = new List<AuditState>();
                }

                return this.auditSettings;
            }

            set
            {
                // The setter stores a copy, so later changes to the caller's collection do not
                // reach this object. A null value throws.
                this.auditSettings = new List<AuditState>(value);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether configure ets.
        /// </summary>
        public bool ConfigureEts
        {
            get
            {
                return this.ets;
            }

            set
            {
                this.ets = value;
            }
        }

        /// <summary>
        /// Gets or sets the log settings.
        /// </summary>
        public ICollection<LogInfo> LogSettings
        {
            get
            {
                // As with AuditSettings, the list is recreated if deserialization left it null.
                if (this.logSettings == null)
                {
                    this.logSettings = new List<LogInfo>();
                }

                return this.logSettings;
            }

            set
            {
                // The value is copied into a new list. A null value throws.
                this.logSettings = new List<LogInfo>(value);
            }
        }
    }
}

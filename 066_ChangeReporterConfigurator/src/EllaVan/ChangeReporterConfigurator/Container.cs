/*
 * Describes a named container with an Id and the audited systems it holds. All three values are
 * plain settable properties with no checks.
 */
using System;
using System.Collections.Generic;

namespace EllaVan.ChangeReporterConfigurator
{
    public class Container
    {
        private Guid _id;
        private string _name;
        private IEnumerable<AuditedSystemInfo> _auditedSystems;

        public Guid Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Stays null until assigned, so callers must check it before enumerating.
        /// </summary>
        public IEnumerable<AuditedSystemInfo> AuditedSystems
        {
            get { return _auditedSystems; }
            set { _auditedSystems = value; }
        }
    }
}

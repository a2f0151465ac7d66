/*
 * Serializable holder for a list of AuditState entries.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SCMLib.AuditConfigurator
{
    [Serializable]
    public class AuditCategoryMap
    {
        private List<AuditState> map = new List<AuditState>();

        public AuditCategoryMap()
        { }

        public List<AuditState> Map
        {
            get
            {
                // If Map was set to null, reading it replaces null with a new empty list, so the
                // getter never returns null.
                if (map == null) map = new List<AuditState>();
                return map;
            }
            set => map = value;
        }
    }
}

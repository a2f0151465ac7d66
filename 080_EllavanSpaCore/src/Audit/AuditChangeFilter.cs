/*
 * Holds the attribute names passed to its constructor in a set that compares them ordinally and
 * ignores case.
 */
using System;
using System.Collections.Generic;
using Ellavan.Spa.Common;

namespace Ellavan.Spa.Core.Audit
{
    class AuditChangeFilter
    {
        public AuditChangeFilter(params string[] objectAttribute)
        {
            Properties = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Properties.Assign(objectAttribute);
        }

        public HashSet<string> Properties { get; private set; }
    }
}

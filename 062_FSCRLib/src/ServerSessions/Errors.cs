/*
 * Defines error records that carry the root they refer to. The unnecessary-audit variant reuses
 * that root and lowers its severity to a warning.
 */
using System;

namespace FSCRLib.ServerSessions
{
    [Serializable]
    public class TooMuchAuditError: Error
    {

        private String root;

        public TooMuchAuditError(String root)
            : base()
        {
            this.Root = root;
        }

        public String Root
        {
            get { return root; }
            set { root = value; }
        }

    }

    [Serializable]

    public class TooMuchUnnecessaryAuditError : TooMuchAuditError
    {
        public TooMuchUnnecessaryAuditError(String root)
            : base(root)
        {
            // This runs after the base constructor, so it overrides any severity the base chain
            // assigned.
            Severity = SeverityLevel.Warning;
        }
    }
}

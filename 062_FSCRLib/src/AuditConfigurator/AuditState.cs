using System;
using LocalPolicyEditor;

namespace FSCRLib.AuditConfigurator
{
    /// <summary>
    /// Describes an audit category and its enabled setting.
    /// </summary>
    [Serializable]
    public class AuditState
    {
        /// <summary>
        /// Field-backed properties keep the type easy to serialize with [Serializable].
        /// </summary>
        private Guid category;
        private AuditEventOption state;

        /// <summary>
        /// Creates an instance and initializes both of its properties.
        /// </summary>
        /// <param name="category">A method's parameter.</param>
        /// <param name="state">A method's parameter.</param>
        public AuditState(Guid category, AuditEventOption state)
        {
            this.category = category;
            this.state = state;
        }

        /// <summary>
        /// Unique audit category ID.
        /// </summary>
        public Guid Category
        {
            // The category GUID is the key that configurators use to look up the matching legacy
            // policy.
            get { return category; }
            set { category = value; }
        }

        /// <summary>
        /// Audit category's "Enabled" setting.
        /// </summary>
        public AuditEventOption State
        {
            get { return state; }
            set { state = value; }
        }
    }
}

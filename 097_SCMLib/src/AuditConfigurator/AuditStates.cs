namespace SCMLib.AuditConfigurator
{
    using System;

    /// <summary>
    /// The audit state.
    /// </summary>
    [Serializable]
    public class AuditState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuditState"/> class.
        /// </summary>
        /// <param name="category">
        /// The category.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        public AuditState()
        {
        }

        public AuditState(Guid category, LocalPolicyEditor.AuditEventOption state)
        {
            // Category holds either a top-level category GUID or a subcategory GUID.
            // GeneratePolicyUiName tells these apart.
            this.Category = category;
            this.State = state;
        }

        #region Properties

        /// <summary>
        /// Gets or sets the category.
        /// </summary>
        public Guid Category { get; set; }

        /// <summary>
        /// Gets or sets the state.
        /// </summary>
        public LocalPolicyEditor.AuditEventOption State { get; set; }

        #endregion Properties
    }

    /// <summary>
    /// The audit state source.
    /// </summary>
    public class AuditStateSource : AuditState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AuditStateSource"/> class.
        /// </summary>
        /// <param name="category">
        /// The category.
        /// </param>
        /// <param name="state">
        /// The state.
        /// </param>
        /// <param name="source">
        /// The source.
        /// </param>
        public AuditStateSource(Guid category, LocalPolicyEditor.AuditEventOption state, string source)
            : base(category, state)
        {
            // A null Source means no group policy object was found for the setting.
            this.Source = source;
        }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        public string Source { get; set; }
    }
}

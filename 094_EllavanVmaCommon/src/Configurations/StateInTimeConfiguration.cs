namespace Ellavan.Vma.Common.Configurations
{
    /// <summary>
    ///     The state in time configuration.
    /// </summary>
    public class StateInTimeConfiguration
    {
        #region Public Properties

        /// <summary>
        ///     Gets or sets a value indicating whether enabled.
        /// </summary>
        public bool Enabled { get; set; }

        #endregion
    }
}

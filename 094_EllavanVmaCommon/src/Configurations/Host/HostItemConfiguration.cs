namespace Ellavan.Vma.Common.Configurations.Host
{
    /// <summary>
    ///     The host item configuration.
    /// </summary>
    /// <typeparam name="TKey">
    ///     The item key type.
    /// </typeparam>
    public class HostItemConfiguration<TKey> where TKey : class
    {
        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="HostItemConfiguration{TKey}" /> class.
        /// </summary>
        /// <exception cref="System.ArgumentNullException">
        /// </exception>
        public HostItemConfiguration(TKey key)
        {
            // Every item needs a key, because key searches call Key.Equals on each item.
            if (key == null)
            {
                throw new System.ArgumentNullException("key");
            }

            this.Key = key;
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the identifier.
        /// </summary>
        public TKey Key { get; set; }

        /// <summary>
        ///     Gets or sets the folder name.
        /// </summary>
        public string FolderName { get; set; }

        public int Version { get; set; }

        public string DisplayName { get; set; }

        #endregion
    }
}

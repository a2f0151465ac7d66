namespace Ellavan.Vma.Common.Configurations.Host
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;

    /// <summary>
    ///     The configuration.
    /// </summary>
    public class HostConfiguration<TItem>
    {
        #region Fields

        private Collection<TItem> _items;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///     Initializes a new instance of the <see cref="HostConfiguration{TItem}" /> class.
        /// </summary>
        public HostConfiguration()
        {
            // The list starts empty, so a new configuration saves as having no items.
            this._items = new Collection<TItem>(new List<TItem>());
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets or sets the items.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// </exception>
        public Collection<TItem> Items
        {
            get
            {
                return this._items;
            }

            set
            {
                // Null is refused so that Items is never null for callers that search or add.
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                this._items = value;
            }
        }

        #endregion
    }
}

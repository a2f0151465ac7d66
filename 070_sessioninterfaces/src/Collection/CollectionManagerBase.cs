using PrivaLio;

namespace sessioninterfaces.Collection
{
    /// <summary>
    /// Base class for creation typed collection managers
    /// </summary>
    /// <typeparam name="TClass">Wrapping class</typeparam>
    /// <typeparam name="TCollection">Storage class, simple container</typeparam>
    public abstract class CollectionManagerBase<TClass, TCollection> where TCollection : new()
    {
        /// <summary>
        /// Load collection from a source
        /// </summary>
        public abstract void Load();
        /// <summary>
        /// Save collection to it's source
        /// </summary>
        public abstract void Save();
        /// <summary>
        /// Simple container for store collection entities
        /// </summary>
        private TCollection _collection = new TCollection();

        /// <summary>
        /// Class constructor
        /// </summary>
        protected CollectionManagerBase()
        {
        }

        /// <summary>
        /// Access point for DataCollection
        /// </summary>
        public TCollection Collection
        {
            get
            {
                return this._collection;
            }
        }
    }
}

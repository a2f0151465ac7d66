using PrivaLio;
using sessioninterfaces.Collection;

namespace sessioninterfaces.Sessions
{
    /// <summary>
    ///    Base class for sessionmanager-objects.
    ///    Contains: sessioncollection, lock object etc
    /// </summary>
    public abstract class SessionManagerBase<TClass, TCollection> : CollectionManagerBase<TClass, TCollection> where TCollection : new()
    {
        /// <summary>
        /// Gets session collection.
        /// </summary>
        public TCollection SessionCollection
        {
            get
            {
                // Same collection as base.Collection, exposed under a session name.
                return base.Collection;
            }
        }
    }
}

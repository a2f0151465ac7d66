/*
 * Wraps one getter delegate as a read-only indexer, calling it on every access so results are
 * never cached copies.
 */
namespace Ellavan.AuditCore.Internal
{
    class KeyProperty<TKey, TValue> : Ellavan.AuditCore.IKeyProperty<TKey, TValue>
    {
        public delegate TValue Getter(TKey param);
        private Getter m_getter = null;

        public KeyProperty(Getter getter)
        {
            m_getter = getter;
        }

        #region IKeyProperty<TKey,TValue> Members
        public TValue this[TKey key]
        {
            get
            {
                return m_getter(key);
            }
        }

        #endregion

    }// KeyProperty
}

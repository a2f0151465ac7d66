/*
 * Exposes one value source through two read-only indexers keyed by different types, each answered
 * by its own delegate; nothing is stored, so every lookup calls the matching getter again.
 */
using Ellavan.AuditCore;

namespace Ellavan.AuditCore.Internal
{
    class DoubleKeyProperty<TKey1, TKey2, TValue>
        : IDoubleKeyProperty<TKey1, TKey2, TValue>
    {
        #region delegates
        public delegate TValue Getter1(TKey1 key1);
        public delegate TValue Getter2(TKey2 key2);
        #endregion

        #region properties
        #region IDoubleKeyProperty<TKey1,TKey2,TValue> members
        public TValue this[TKey1 key1]
        {
            get
            {
                return m_getter1(key1);
            }
        }

        /// <summary>
        /// Overload resolution on the argument's static type picks the indexer; if TKey1 and TKey2
        /// are the same type, an indexing call is ambiguous.
        /// </summary>
        public TValue this[TKey2 key2]
        {
            get
            {
                return m_getter2(key2);
            }
        }
        #endregion
        #endregion

        #region constructor
        public DoubleKeyProperty(Getter1 getter1, Getter2 getter2)
        {
            // Both getters are checked before either field is set.
            if (getter1 == null || getter2 == null)
            {
                Hrx.ThrowInvalidArg();
            }
            m_getter1 = getter1;
            m_getter2 = getter2;
        }
        #endregion

        #region data members
        private Getter1 m_getter1 = null;
        private Getter2 m_getter2 = null;
        #endregion
    };// DoubleKeyProperty
}

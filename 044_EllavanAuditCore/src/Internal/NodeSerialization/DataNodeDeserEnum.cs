/*
 * Exposes deserialization as a sequence of nodes that can be enumerated again. Each call to
 * GetEnumerator first runs the reset callback to rewind the data source, then builds a
 * DataNodeEnumerator whose own NodeDeserializer opens a fresh native context. MoveNext then pulls
 * one node at a time from that context. All enumerators share the same reader callback and so the
 * same source position, so they should be enumerated one at a time.
 */
using Ellavan.AuditCore.NodeSerialization;
using System.Collections;
using System.Collections.Generic;


namespace Ellavan.AuditCore.Internal.NodeSerialization
{
    class DataNodeDeserEnum : IEnumerable<IACNode>
    {
        #region private data declarations

        private NodeSerializationFormat         m_fmt;
        private NodeDeSerializationOpts         m_dsrOpts;
        private NodeDeserializer.BlobReaderCallback_t m_blobCb;
        private ResetCallback_t                 m_resetCb;

        #endregion

        #region constructors
        public DataNodeDeserEnum(NodeSerializationFormat fmt, NodeDeSerializationOpts dsrOpts, NodeDeserializer.BlobReaderCallback_t blobCb, ResetCallback_t resetCb)
        {
            m_fmt     = fmt;
            m_dsrOpts = dsrOpts;
            m_blobCb  = blobCb;
            m_resetCb = resetCb;
        }
        #endregion

        #region IEnumerable<T> implementation
        virtual public IEnumerator<IACNode> GetEnumerator()
        {
            return CreateEnumerator();
        }

        #endregion

        #region IEnumerable implementation
        IEnumerator IEnumerable.GetEnumerator()
        {
            return CreateEnumerator();
        }
        #endregion

        private IEnumerator<IACNode> CreateEnumerator()
        {
            // Rewinding here lets a second foreach over the same instance start again from the
            // first node.
            if (null != m_resetCb)
            {
                m_resetCb();
            }

            return new DataNodeEnumerator(m_fmt, m_dsrOpts, m_blobCb, m_resetCb);
        }

        #region Nested classes [IEnumerator]

        private class DataNodeEnumerator : IEnumerator<IACNode>
        {
            #region Data members

            private ResetCallback_t m_resetCb;
            private ACNode          m_current;
            private NodeDeserializer    m_deser;

            #endregion

            #region Constructor

            /// <summary>
            /// Creating the NodeDeserializer opens the native context at once, because its
            /// constructor calls Reset.
            /// </summary>
            public DataNodeEnumerator(NodeSerializationFormat fmt, NodeDeSerializationOpts dsrOpts, NodeDeserializer.BlobReaderCallback_t blobCb, ResetCallback_t resetCb)
            {
                m_deser    = new NodeDeserializer(fmt, dsrOpts, blobCb);
                m_resetCb  = resetCb;
            }
            #endregion

            #region IEnumerator<T> implementation
            /// <summary>
            /// Returns null before the first successful MoveNext and after Reset; after MoveNext
            /// returns false it still returns the last node read.
            /// </summary>
            virtual public IACNode Current
            {
                get { return GetCurrent(); }
            }

            /// <summary>
            /// Resets this instance.
            /// </summary>
            virtual public void Reset()
            {
                // The source is rewound before the native context is reopened, so the new context
                // reads from the start.
                if (null != m_resetCb)
                {
                    m_resetCb();
                }
                m_current = null;

                m_deser.Reset();
            }

            #endregion

            #region IDispsble implementation
            /// <summary>
            /// Disposes the managed resources.
            /// </summary>
            virtual public void Dispose()
            {
                // The null check makes a second Dispose harmless.
                if (null != m_deser)
                {
                    m_deser.Dispose();
                    m_deser = null;
                }
            }

            #endregion

            #region IEnumerator implementation
            object System.Collections.IEnumerator.Current
            {
                get { return GetCurrent(); }
            }
            #endregion

            /// <summary>
            /// Advances to the next node.
            /// </summary>
            /// <returns></returns>
            virtual public bool MoveNext()
            {
                ACNodeHandle    hNode   = null;

                // Next reports true only when the native call yielded exactly one node.
                bool bRes = m_deser.Next(out hNode);

                if (bRes)
                {
                    m_current = new ACNode(hNode, true);
                }

                return bRes;
            }

            #region Private functions

            private IACNode GetCurrent()
            {
                return m_current;
            }

            #endregion
        }

        #endregion

        /// <summary>
        /// Called with no arguments to rewind whatever source the reader callback reads from.
        /// </summary>
        public delegate void ResetCallback_t();
    }
}

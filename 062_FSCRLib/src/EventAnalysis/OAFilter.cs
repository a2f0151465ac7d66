/*
 * Base for open/close filters built on FilterWithHashedBuffer of FileEvent. The outer class
 * records the buffer size. Its nested FilterCore adds a second buffer, openBuffer, of the same
 * size, whose comparer matches events only by handle id.
 */
using System.Collections.Generic;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.Streams.Util;
using FSCRLib.DatabaseManagement.NG;

namespace FSCRLib.EventAnalysis
{
    /// <summary>
    /// FilterWithHashedBuffer implementation for open/close events
    /// </summary>
    abstract class OAFilter : FilterWithHashedBuffer<FileEvent>
    {
        /// <summary>
        /// Keeps the size passed to the base constructor, so derived types in this assembly can
        /// read it.
        /// </summary>
        protected internal int bufSize;

        protected OAFilter(int size) : base(size)
        {
            bufSize = size;
        }

        /// <summary>
        /// OAFilter base core abstract class
        /// </summary>
        protected abstract class FilterCore : FilterWithHashedBuffer<FileEvent, FileEvent>.FilterCore
        {
            protected internal HashedBuffer<FileEvent, FileEvent> openBuffer;

            /// <summary>
            /// Default ctor.
            /// </summary>
            /// <param name="size"></param>
            public FilterCore(int size) : base(size, null)
            {
                // The core's own buffer gets a null comparer; this one uses OaByHandleComparer, so
                // events with equal HandleId match whatever their path or type.
                openBuffer = new HashedBuffer<FileEvent, FileEvent>(size, new OaByHandleComparer<FileEvent>());
            }
        }
    }

    class OaByHandleComparer<T> : IEqualityComparer<T> where T : IOAEvent
    {
        public bool Equals(T x, T y)
        {
            // A null on either side counts as unequal, even null against null; GetHashCode reads
            // HandleId directly and so needs a non-null object.
            if (x == null || y == null)
                return false;

            return (x.HandleId == y.HandleId);
        }

        public int GetHashCode(T obj)
        {
            return obj.HandleId.GetHashCode();
        }
    }
}

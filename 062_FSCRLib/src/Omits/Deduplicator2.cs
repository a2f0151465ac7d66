/*
 * Passes an Error only if no equal error, by the given comparer, is already held in its hashed
 * buffer of the given size.
 */
using FSCRLib.ServerSessions;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using System;
using System.Collections.Generic;

namespace FSCRLib.Omits
{
    public class Deduplicator2 : SimpleFilter<Error>
    {
        public Deduplicator2(int bufferSize, IEqualityComparer<Error> comparer)
        {
            _bufferSize = bufferSize;
            _comparer = comparer;
        }

        protected override IFilterCore CreateFilterCore()
        {
            return new CoreImpl(_bufferSize, _comparer);
        }

        private class CoreImpl : IFilterCore
        {
            public CoreImpl(int bufferSize, IEqualityComparer<Error> comparer)
            {
                _buffer = new HashedBuffer<Error, Error>(bufferSize, comparer);
            }

            /// <summary>
            /// Example with comparer equality: the sequence A, B, A yields true, true, false. A
            /// repeat is removed and pushed again rather than left where it was, so the buffer
            /// holds a single copy recorded at its latest sighting.
            /// </summary>
            public bool Filter(Error obj)
            {
                bool retVal = !_buffer.Contains(obj);
                if( !retVal )
                    _buffer.Remove(obj);
                _buffer.Push(obj, obj);
                return retVal;
            }

            HashedBuffer<Error, Error> _buffer = null;
        }

        private int _bufferSize;
        private IEqualityComparer<Error> _comparer;
    }
}

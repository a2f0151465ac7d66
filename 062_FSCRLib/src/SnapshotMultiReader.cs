/*
 * Merges several input streams, each sorted by the same comparer, into aligned rows. One buffered
 * head is kept per stream; each Read finds the smallest head and emits a row with that head in
 * every slot whose head compares equal to it, and default(T) in every other slot. Only the matched
 * streams are advanced. For example, heads "a" and "b" give ["a", null] and leave stream 1 waiting
 * on "b". Once every head is default(T), Read returns null.
 */
using System;
using System.Collections.Generic;
using FSCRLib.Streams.Util;

namespace FSCRLib
{
    class SnapshotMultiReader<T> : IInputProvider<IList<T>>
    {
        public SnapshotMultiReader(IList<IInputProvider<T>> conveyers, IComparer<T> comparer)
        {
            // At least two streams are required; fewer throws, with the count as the message.
            if (conveyers.Count < 2)
            {
                throw new ArgumentOutOfRangeException(nameof(conveyers), conveyers.Count.ToString());
            }

            _conveyers = conveyers;
            _comparer = comparer;
        }

        public IDisposableInputConveyer<IList<T>> CreateInput()
        {
            return new MultiReader(_conveyers, _comparer);
        }

        private sealed class MultiReader : DisposableInputConveyer<IList<T>>
        {
            public MultiReader(IList<IInputProvider<T>> conveyers, IComparer<T> comparer)
            {
                _comparer = comparer;
                _conveyers = new List<IDisposableInputConveyer<T>>();
                foreach (IInputProvider<T> t in conveyers)
                {
                    // The first element of each stream is read here, so the inputs are opened and
                    // begin to be consumed as soon as the reader is created.
                    IDisposableInputConveyer<T> ic = t.CreateInput();
                    _conveyers.Add(ic);
                    _inputData.Add(ic.Read());
                }
            }

            public override IList<T> Read()
            {
                List<T> retval = new List<T>();

                // Works on a copy so that stripping the empty heads leaves the slot positions in
                // _inputData intact.
                List<T> inputData = new List<T>(_inputData);
                while (inputData.Remove(default(T)))
                {
                }

                if (inputData.Count == 0)
                {
                    return null;
                }

                inputData.Sort(_comparer);
                T retMin = inputData[0];

                for (int i = 0; i < _inputData.Count; ++i)
                {
                    if (_inputData[i] != null && _comparer.Compare(retMin, _inputData[i]) == 0)
                    {
                        retval.Add(_inputData[i]);
                        _inputData[i] = _conveyers[i].Read();
                    }
                    else
                    {
                        retval.Add(default(T));
                    }
                }

                // The row has exactly one entry per stream, in provider order, and is returned
                // read-only.
                return retval.AsReadOnly();
            }

            protected override void Dispose(bool disposing)
            {
                foreach (IDisposableInputConveyer<T> conveyer in _conveyers)
                {
                    conveyer.Dispose();
                }
            }

            private IList<IDisposableInputConveyer<T>> _conveyers;

            private IComparer<T> _comparer;

            private List<T> _inputData = new List<T>();
        }

        private IList<IInputProvider<T>> _conveyers;

        private IComparer<T> _comparer;
    }
}

/*
 * Turns two snapshot streams of file system objects into a stream of change records.
 * SnapshotMultiReader merges the before and after providers into two-slot lists, with null in the
 * slot where an object is absent. MyConveyer reads one list at a time and hands it to a
 * FilteringState. It then turns the pair into add, remove or modify events through FSChangeBuilder
 * and passes them through the optional filter. Each Data result carries the path, the aligned pair
 * and the remaining events, and a null Data marks the end of the stream.
 */
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;
using FSCRLib.Streams.Util.Writers;
using System.Collections.Generic;

namespace FSCRLib
{
    class SnapshotComparer : IInputProvider<SnapshotComparer.Data>
    {
        /// <summary>
        /// Result of one merge step; the constructor stores the references it is given rather than
        /// copying the list or collection.
        /// </summary>
        public class Data
        {
            public Data(string path, IList<FSObject> objectList, ICollection<FsEvent> objectChanges)
            {
                _objectPath = path;
                _objectList = objectList;
                _objectChanges = objectChanges;
            }

            public string ObjectPath
            {
                get
                {
                    return _objectPath;
                }
            }

            public ICollection<FsEvent> ObjectChanges
            {
                get
                {
                    return _objectChanges;
                }
            }

            public IList<FSObject> ObjectList
            {
                get
                {
                    return _objectList;
                }
            }

            private string _objectPath;

            private ICollection<FsEvent> _objectChanges;

            private IList<FSObject> _objectList;
        }

        /// <summary>
        /// Both providers must yield objects in FSObjectComparer order, because the multi-reader
        /// pairs them by taking the smallest head under that comparer; fsBefore fills slot 0 and
        /// fsAfter slot 1, and a null filter leaves events unfiltered.
        /// </summary>
        public SnapshotComparer(IInputProvider<FSObject> fsBefore, IInputProvider<FSObject> fsAfter, IFilter<FsEvent> filter, bool isGeneric)
        {
            _reader = new SnapshotMultiReader<FSObject>(new IInputProvider<FSObject>[] { fsBefore, fsAfter }, new FSObjectComparer());
            _filter = filter;
            _isGeneric = isGeneric;
        }

        /// <summary>
        /// Opens new inputs on both providers through the multi-reader; disposing the returned
        /// conveyer disposes them again.
        /// </summary>
        public IDisposableInputConveyer<Data> CreateInput()
        {
            return new MyConveyer(_reader.CreateInput(), 2, _filter, _isGeneric);
        }

        private sealed class MyConveyer : DisposableInputConveyer<Data>
        {
            public MyConveyer(IDisposableInputConveyer<IList<FSObject>> conveyer, int filteringStateArg, IFilter<FsEvent> filter, bool isGeneric)
            {
                _filteringState = new FilteringState(filteringStateArg);
                _reader = conveyer;
                _filter = filter;
                _isGeneric = isGeneric;
            }

            public override Data Read()
            {
                // A null list means every underlying stream is exhausted, which ends this stream
                // as well.
                IList<FSObject> snapshotList = _reader.Read();
                if (snapshotList == null)
                {
                    return null;
                }

                // The filtering state is updated with every aligned list before any IsFiltered
                // query is made for that list, even when the list yields no events.
                _filteringState.Update(snapshotList);

                List<FsEvent> changeList = new List<FsEvent>();
                string objectPath = null;

                // Walks adjacent slots; with the two snapshots built here this is a single step
                // comparing slot 0 (before) with slot 1 (after).
                for (int i = 0; i < snapshotList.Count - 1; ++i)
                {
                    FSObject snapshotStateFirst = snapshotList[i];
                    FSObject snapshotStateSecond = snapshotList[i + 1];

                    // The path comes from the before object when present, otherwise from the after
                    // object; for a pair [null, x] it is x.ObjectPath, and for [null, null] it
                    // stays null.
                    if (snapshotStateFirst != null)
                    {
                        objectPath = snapshotStateFirst.ObjectPath;
                    }
                    else if (snapshotStateSecond != null)
                    {
                        objectPath = snapshotStateSecond.ObjectPath;
                    }

                    changeList.AddRange(ProcessStates(snapshotStateFirst, snapshotStateSecond, i));
                }

                return new Data(objectPath, snapshotList, FilterChanges(changeList));
            }

            /// <summary>
            /// Picks the event kind from which side is present: only dst gives an add, only src a
            /// remove, both give a comparison, and neither leaves the empty list. Adds are checked
            /// against the filtering state at index and removes at index + 1, while modifications
            /// skip that check.
            /// </summary>
            private ICollection<FsEvent> ProcessStates(FSObject srcState, FSObject dstState, int index)
              {
                ICollection<FsEvent> retval = new List<FsEvent>();

                if (srcState == null)
                {
                    if (dstState != null)
                    {
                        if (!_filteringState.IsFiltered(index, dstState.ObjectPath))
                        {
                            retval = FSChangeBuilder.ConvertToAdd(dstState, _isGeneric);
                        }
                    }
                }
                else
                {
                    if (dstState == null)
                    {
                        if (!_filteringState.IsFiltered(index + 1, srcState.ObjectPath))
                        {
                            retval = FSChangeBuilder.ConvertToRemove(srcState, _isGeneric);
                        }
                    }
                    else
                    {
                        // A pair the comparer ranks apart is treated by the same remove and add
                        // rules used for a missing side.
                        int cmpRes = _srcState.Compare(srcState, dstState);
                        if (cmpRes < 0)
                        {
                            if (!_filteringState.IsFiltered(index + 1, srcState.ObjectPath))
                            {
                                retval = FSChangeBuilder.ConvertToRemove(srcState, _isGeneric);
                            }
                        }
                        else if (cmpRes > 0)
                        {
                            if (!_filteringState.IsFiltered(index, dstState.ObjectPath))
                            {
                                retval = FSChangeBuilder.ConvertToAdd(dstState, _isGeneric);
                            }
                        }
                        else if (cmpRes == 0)
                        {
                            retval = FSChangeBuilder.ConvertToModify(srcState, dstState, _isGeneric);
                        }
                    }
                }

                return retval;
            }

            /// <summary>
            /// Without a filter the events are copied into a new list. Otherwise each event is
            /// written to an output conveyer the filter builds around a collector over retval, so
            /// retval holds only what the filter forwards to that collector.
            /// </summary>
            private ICollection<FsEvent> FilterChanges(IEnumerable<FsEvent> changes)
            {
                if (_filter == null)
                {
                    return new List<FsEvent>(changes);
                }

                List<FsEvent> retval = new List<FsEvent>();
                CollectionOutput<FsEvent> collector = new CollectionOutput<FsEvent>(retval);
                IOutputConveyer<FsEvent> output = _filter.CreateOutputConveyer(collector);
                foreach (FsEvent hunt in changes)
                {
                    output.Write(hunt);
                }

                return retval;
            }

            /// <summary>
            /// Releases the merged reader, which in turn disposes the before and after inputs.
            /// </summary>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    if (_reader != null)
                    {
                        _reader.Dispose();
                    }
                }
            }

            /// <summary>
            /// Separate instance of the comparer type the merge uses, applied to order src against
            /// dst.
            /// </summary>
            private FSObjectComparer _srcState = new FSObjectComparer();
            private FilteringState _filteringState;
            private IDisposableInputConveyer<IList<FSObject>> _reader;
            private IFilter<FsEvent> _filter;
            private bool _isGeneric = true;
        }

        private SnapshotMultiReader<FSObject> _reader;

        private IFilter<FsEvent> _filter;

        private bool _isGeneric = true;
    }
}

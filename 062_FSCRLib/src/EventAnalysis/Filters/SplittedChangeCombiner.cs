/*
 * Merges events that the buffer's comparer treats as the same into the first one stored, pooling
 * their details.
 */
using System;
using System.Collections.Generic;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util;
using FSCRLib.Streams.Util.Filters;

namespace FSCRLib.EventAnalysis.Filters
{
    internal class SplittedChangeCombiner : FilterWithHashedBuffer<FsEvent>
    {
        private sealed class FilterCoreImpl : FilterCore
        {
            private HashSet20<FsDetail> m_details = new HashSet20<FsDetail>(new FscPropByNameComparer());

            public FilterCoreImpl(int bufferSize, IEqualityComparer<FsEvent> comparer)
                : base(bufferSize, comparer)
            {
            }

            /// <summary>
            /// Requires single-user events, so input must already be split per user. A new event is
            /// buffered under itself. A repeat folds its details into the stored event, which keeps
            /// its place, while the later event itself is not buffered.
            /// </summary>
            public override void Put(FsEvent fsEvent)
            {
                if (fsEvent.WhoData.Count > 1)
                    throw new ArgumentException();

                if (Buffer.Contains(fsEvent))
                {
                    FsEvent stored = Buffer.Get(fsEvent);

                    // m_details is a reused scratch set: clearing it first keeps details from
                    // earlier merges out, and FscPropByNameComparer removes duplicates between the
                    // two lists.
                    m_details.Clear();
                    m_details.Put(stored.Details);
                    m_details.Put(fsEvent.Details);

                    stored.Details.Clear();
                    foreach (FsDetail detail in m_details.Keys)
                        stored.Details.Add(detail);
                }
                else
                {
                    Buffer.Push(fsEvent, fsEvent);
                }
            }
        }

        #region protected abstract FilterWithHashedBuffer<FsEvent> Members

        protected override FilterCore CreateFilterCore()
        {
            return new FilterCoreImpl(BufferSize, Comparer);
        }

        #endregion protected abstract FilterWithHashedBuffer<FsEvent> Members
    }
}

/*
 * An output conveyer that is also disposable, reports a count and its file names, and adds Init,
 * Close and bulk WriteRange.
 */
using System;
using System.Collections.Generic;
using FSCRLib.Impl;

namespace FSCRLib.EventAnalysis.Streams
{
    public interface IAccumulator<T> : OutputConveyer<T>, IDisposable
    {
        int Count { get; }

        string FileName { get; }
        string FullFileName { get; }

        void Init();
        void Close();
        void WriteRange(IEnumerable<T> list);
    }
}

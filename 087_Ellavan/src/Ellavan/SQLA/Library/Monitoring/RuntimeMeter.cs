using System;
using System.Diagnostics;

namespace Ellavan.SQLA.Library.Monitoring
{
    public interface IMeter : IDisposable
    {
        void Execute(Action action, int count);
    }

    /// <summary>
    /// Times the actions it runs and traces their count and total time under its category when
    /// disposed.
    /// </summary>
    public sealed class RuntimeMeter : IMeter
    {
        private readonly string category;
        private readonly Stopwatch total = new Stopwatch();
        private int count;

        public RuntimeMeter(string category)
        {
            this.category = category;
        }

        /// <summary>
        /// Runs the action, timing it as count runs.
        /// </summary>
        public void Execute(Action action, int count)
        {
            total.Start();
            try
            {
                action();
            }
            finally
            {
                total.Stop();
                this.count += count;
            }
        }

        public void Dispose()
        {
            Trace.TraceInformation("{0}: {1} runs in {2}", category, count, total.Elapsed);
        }
    }
}

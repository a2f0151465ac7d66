using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PrivaLio;
using Xunit;

namespace Security.Tests.PrivaLioTests
{
    [Collection("PrivaLio tracing")]
    public class TracingTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pl-trace-" + Guid.NewGuid().ToString("N"));
        private readonly TraceListener[] before = Trace.Listeners.Cast<TraceListener>().ToArray();

        public void Dispose()
        {
            foreach (TraceListener listener in Trace.Listeners.Cast<TraceListener>().Except(before).ToArray())
            {
                Trace.Listeners.Remove(listener);
                listener.Dispose();
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void InitTracingWritesTimestampedLinesAndHandleErrorRecordsTheError()
        {
            TraceHelper.InitTracing(dir, "job");
            Trace.TraceInformation("first line of the job");
            string message = TraceHelper.HandleError(null, false, new InvalidOperationException("disk is full"));

            string file = Path.Combine(dir, "Logs", "job.log");
            Assert.Equal(file, TraceHelper.TraceFileName);
            Trace.Flush();
            string text = ReadShared(file);
            string line = text.Split('\n').First(l => l.Contains("first line of the job"));
            // Each line carries the thread id and the time before the message.
            Assert.Contains(System.Threading.Thread.CurrentThread.ManagedThreadId.ToString(), line);
            Assert.Contains(DateTime.Now.Year.ToString(), line);
            Assert.Contains("disk is full", message);
            Assert.Contains(Path.Combine(dir, "Logs"), message);
            Assert.Contains("disk is full", text);
        }

        private static string ReadShared(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
                return reader.ReadToEnd();
        }
    }
}

/*
 * Writes trace output to a file, and prefixes each WriteLine with the calling thread's managed ID
 * and the local time.
 */
using System;
using System.Diagnostics;
using System.Threading;

internal sealed class TimestampedTraceListener : TextWriterTraceListener
{
    public TimestampedTraceListener(string fileName) : base(fileName)
    {
    }

    public override void WriteLine(string message)
    {
        string[] values = new string[6];
        values[0] = StringLookup.hg(284480426);
        values[1] = Thread.CurrentThread.ManagedThreadId.ToString();
        values[2] = StringLookup.hg(284480409);
        // DateTime.Now.ToString() formats the time in the current culture; inherited Write calls
        // get no prefix.
        values[3] = DateTime.Now.ToString();
        values[4] = StringLookup.hg(284480398);
        values[5] = message;
        string text = string.Concat(values);
        base.WriteLine(text);
    }
}

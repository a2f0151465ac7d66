using System;

namespace Ellavan.Common.Sit.Tracer
{
    /// <summary>
    /// The tracer of a command-line run: the lines go to the console the run was started from.
    /// </summary>
    public sealed class TracerStub : ITracer
    {
        public void Error(string message)
        {
            Console.Error.WriteLine(message);
        }

        public void Warning(string message)
        {
            Console.Error.WriteLine(message);
        }

        public void Info(string message)
        {
            Console.WriteLine(message);
        }

        public void Debug(string message)
        {
        }
    }
}

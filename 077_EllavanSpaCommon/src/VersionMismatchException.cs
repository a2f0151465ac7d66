/*
 * Exception that records the expected and actual versions alongside its message; both are set
 * once, in the constructor.
 */
using System;

namespace Ellavan.Spa.Common
{
    public class VersionMismatchException : Exception
    {
        public VersionMismatchException(Version expected, Version actual, string message)
            : base(message)
        {
            ExpectedVersion = expected;
            ActualVersion = actual;
        }

        public Version ExpectedVersion { get; private set; }

        public Version ActualVersion { get; private set; }
    }
}

/*
 * Lets a component report whether it collected errors, and which.
 */
#nullable disable
using System.Collections.Generic;

namespace UAVR.Common.Errors
{
    public interface IErrorContainer
    {
        bool HasError { get; }

        IEnumerable<Error> Errors { get; }
    }
}

/*
 * Declares a single method for objects to report their System.Version number.
 */
using System;

namespace Ellavan.Spa.Common
{
    public interface IVersion
    {
        Version GetVersionNumber();
    }
}

/*
 * Declares a typed, covariant Clone that returns the implementing type itself.
 */
using System;

namespace Ellavan.Spa.Common
{
    public interface ICloneable<out T> where T: ICloneable<T>
    {
        T Clone();
    }
}

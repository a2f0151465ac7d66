/*
 * Converts a configuration object of a listed older type into the newer one.
 */
using System;
using System.Collections.Generic;

namespace Ellavan.SQLA.Library.ConfigVersion {
    public interface IConverter {
        List<Type> CanConvertFrom();

        object ConvertFrom(object config);
    }
}

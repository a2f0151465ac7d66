// Stands in for PowerShell's PSTypeConverter: the base of a converter that a types.ps1xml TypeConverter
// entry names; PowerShell asks it CanConvert* and then calls Convert* with the value to convert.
using System;

namespace System.Management.Automation
{
    public abstract class PSTypeConverter
    {
        public abstract bool CanConvertFrom(object sourceValue, Type destinationType);

        public abstract object ConvertFrom(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase);

        public abstract bool CanConvertTo(object sourceValue, Type destinationType);

        public abstract object ConvertTo(object sourceValue, Type destinationType, IFormatProvider formatProvider, bool ignoreCase);
    }
}

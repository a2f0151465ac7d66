/*
 * Converts a flags enum value to text by joining the localized names of its set flags with " | ";
 * any other target type goes to the base Localizer.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Globalization;

namespace SCMLib
{
    /// <summary>Dynamically transforms Win32/WMI enumertors into descriptive strings composed of one or more '|'-joined flags</summary>
    internal abstract class FlagEnumLocalizer : Localizer
    {
        // Flags Enum bit names
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(String))
            {
                List<String> names = new List<string>();
                foreach (object name in Enum.GetValues(LocalizableType))
                {
                    // A member is listed when it shares any bit with the value or equals it
                    // exactly, so a zero member shows up only for value 0. With members 1, 2 and
                    // 4, value 5 lists the names for 1 and 4. A name missing from the resources
                    // falls back to the member name.
                    if (((int)value & (int)name) > 0 || (int)value == (int)name)
                    {
                        names.Add(ResManager.GetString(name.ToString()) ?? name.ToString());
                    }
                }
                return String.Join(" | ", names.ToArray());
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

/*
 * Converts values of LocalizableType to display text by looking up each enum member's name in
 * ResManager, falling back to the plain name when no resource exists. Every other destination
 * type, and any value matching no member, goes to the base conversion.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace SCMLib
{
    internal abstract class EnumLocalizer : Localizer
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                foreach (object obj in Enum.GetValues(LocalizableType))
                {
                    // Both sides are unboxed as int, so this works only for int values and
                    // int-based enums; if several members share a value, the first in GetValues
                    // order wins.
                    if ((int)value == (int)obj)
                    {
                        string text = ResManager.GetString(obj.ToString());
                        if (text == null)
                        {
                            text = obj.ToString();
                        }
                        return text;
                    }
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

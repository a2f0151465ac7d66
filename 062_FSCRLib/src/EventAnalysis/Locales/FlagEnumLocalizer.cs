/*
 * Converts a flag value to a comma-separated list of localized member names. Each LocalizableType
 * member that overlaps the value is looked up in ResManager by name, falling back to the name
 * itself. Destinations other than string go to the base TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Ellavan.Utils;

namespace FSCRLib.EventAnalysis.Locales
{
    abstract class FlagEnumLocalizer : Localizer
    {
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context,
           System.Globalization.CultureInfo culture,
           object value,
           Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                var values = new List<string>();
                foreach (object item in Enum.GetValues(LocalizableType))
                {
                    // A member is listed if it shares any bit with the value. The equality test
                    // lets a zero member match a zero value. Example: value 3 with members 1, 2
                    // and 3 lists all three.
                    if (((int)value & (int)item) > 0 || (int)value == (int)item)
                    {                        
                        object val = item;
                        string resource = ResManager.GetString(val.ToString());
                        if (resource == null)
                            resource = val.ToString();
                        values.Add(resource);
                    }
                }

                // When nothing matches, for example value 0 with no zero member, the result is an
                // empty string.
                return String.Join(", ", values.ToArray());
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

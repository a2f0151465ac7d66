/*
 * Converts one enum value to a string. It finds the LocalizableType member with the same integer
 * value and looks up that member's name in ResManager. If no resource exists, the name itself is
 * used. Values with no matching member, and destinations other than string, are handed to the base
 * TypeConverter.
 */
using System;
using System.Text;

using FSCRLib.Properties;

using Ellavan.Utils;

namespace FSCRLib.EventAnalysis.Locales
{
    abstract class EnumLocalizer : Localizer
    {
        public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, 
            System.Globalization.CultureInfo culture, 
            object value, 
            Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                foreach (object item in Enum.GetValues(LocalizableType))
                {
                    // Both casts assume value and the members hold int values.
                    if ((int)value == (int)item)
                    {
                        
                        object val = item;
                        // The lookup key is the member name, so a missing resource falls back to
                        // that bare name.
                        string resource = ResManager.GetString(val.ToString());
                        if (resource == null)
                            resource = val.ToString();

                        return resource;
                    }
                }
                return base.ConvertTo(context, culture, value, destinationType);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

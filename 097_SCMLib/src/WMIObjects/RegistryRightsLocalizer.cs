/*
 * Converts a flags value of registry rights into a comma-separated list of localized right names.
 * Conversion to string is the only direction added; every other conversion is left to the
 * TypeConverter base class.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel;
using System.Resources;
using SCMLib.Properties;
using SCMLib.EventAnalysis.Locales;
using System.Reflection.Emit;

namespace SCMLib.WMIObjects
{
    public class RegistryRightsLocalizer : TypeConverter
    {
        public override bool CanConvertFrom(
            ITypeDescriptorContext context,
            Type sourceType)
        {
            // Only the base behaviour applies, so parsing a string back into rights is not added
            // here.
            return base.CanConvertFrom(context, sourceType);
        }
        public override bool CanConvertTo(
            ITypeDescriptorContext context,
            Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(
            ITypeDescriptorContext context,
            System.Globalization.CultureInfo culture,
            object value,
            Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                LocalizableRegistryRights rr = (LocalizableRegistryRights)value;
                List<string> RRstrings = new List<string>();
                ResourceManager resources = RegistryRightsResources.ResourceManager;
                // Each enum member is tested against the value. A composite member whose bits
                // overlap any set bit is listed too, and a zero-valued member never is.
                foreach (LocalizableRegistryRights val in Enum.GetValues(typeof(LocalizableRegistryRights)))
                {
                    if ((rr & val) > 0)
                    {
                        // The member's name is the resource key. If no string exists, GetString
                        // yields null, which Join writes as an empty item.
                        RRstrings.Add(resources.GetString(val.ToString()));
                    }
                }
                // When no members match, the result is an empty string.
                return string.Join(", ", RRstrings.ToArray());
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}

/*
 * Base TypeConverter for the enum localizers. Subclasses set ResManager and LocalizableType in
 * their constructors, and both must be set before any conversion runs. It always reports that it
 * can convert to string and leaves every other direction to the base class.
 */
using System;
using System.ComponentModel;
using System.Resources;

namespace FSCRLib.EventAnalysis.Locales
{
    abstract class Localizer : TypeConverter
    {
        private ResourceManager resManager;
        private Type localizableType;

        protected ResourceManager ResManager
        {
            get { return resManager; }
            set { resManager = value; }
        }

        protected Type LocalizableType
        {
            get { return localizableType; }
            set { localizableType = value; }
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            // Conversion to string is advertised for every context, before the base class is
            // asked.
            if (destinationType == typeof(string))
                return true;

            return base.CanConvertTo(context, destinationType);
        }
    }
}

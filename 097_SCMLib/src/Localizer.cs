/*
 * Base type converter for localized display: it reports that it can convert to string and
 * otherwise defers to TypeConverter. It holds a ResourceManager and the type being localized for
 * subclasses to use; neither is set here, so both are null until a subclass assigns them.
 */
namespace SCMLib
{
    using System;
    using System.ComponentModel;
    using System.Resources;

    internal abstract class Localizer : TypeConverter
    {
        private ResourceManager res;
        private Type type;

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Only string is added as a target; any other target type, and every source type, follows
        /// the base TypeConverter rules.
        /// </summary>
        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        protected ResourceManager ResManager
        {
            get
            {
                return this.res;
            }
            set
            {
                this.res = value;
            }
        }

        protected Type LocalizableType
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }
    }
}

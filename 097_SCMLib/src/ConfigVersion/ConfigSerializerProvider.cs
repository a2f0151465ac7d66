using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SCMLib.ConfigVersion
{

    /// <summary>
    /// Implements basic functional for <class name="IDataSerializerProvider"/>,
    /// all inheritet classes have to define <field name="serializers"/>, 
    /// <field name="currentType"/>, and <field name="legacyType"/>
    /// </summary>
    public abstract class ConfigSerializerProvider: IDataSerializerProvider
    {
        /// <summary>
        /// Must contain entries for currentType, legacyType and every type that may appear as a
        /// stored DataType; a missing key throws KeyNotFoundException.
        /// </summary>
        protected Dictionary<Type, XmlSerializer> serializers;
        protected Type currentType;
        protected Type legacyType;

        public XmlSerializer LegacySerializer
        {
            get
            {
                // Throws if legacyType is null, so ConfigHelper's null check alone does not cover
                // a provider without a legacy type.
                return serializers[legacyType];
            }
        }

        public XmlSerializer CurrentSerializer
        {
            get
            {
                return serializers[currentType];
            }
        }

        public XmlSerializer GetSerializerByType(Type dataType)
        {
            return serializers[dataType];
        }
    }

}

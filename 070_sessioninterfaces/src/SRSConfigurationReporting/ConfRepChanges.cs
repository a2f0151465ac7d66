/*
 * Records one configuration change as a ChangeType paired with an IConfRepPropertyValue. That
 * value holds the session time, object type, property, GUID and the after and before values. The
 * two long constructors build a ConfRepPropertyValue from raw strings, and the third wraps one the
 * caller already built. The parameterless constructor gives a zero change type and an empty value,
 * and both fields stay settable through the properties.
 */
using System;
using System.Xml.XPath;
using System.Xml.Serialization;

using PrivaLio;
using PrivaLio.DataBase;
using PrivaLio.Xml;

namespace sessioninterfaces.SRSConfigurationReporting
{
    public class ConfRepChanges : IConfRepChanges
    {
        ChangeType ctChangeType;
        IConfRepPropertyValue cpValue;

        /// <summary>
        /// All the string parameters are positional, so swapping two of them still compiles;
        /// sObjectOriginalPropertyName sits between the type and the property, which the
        /// seven-argument form lacks.
        /// </summary>
        public ConfRepChanges(DateTime dtSession, ChangeType ctChangeType,
           string sObjectType, string sObjectOriginalPropertyName,
           string sObjectProperty,
           string sObjectGUID, string sValue, string sBeforeValue)
        {
            ConfRepPropertyValue confRepPropValue = new ConfRepPropertyValue(dtSession, sObjectType, sObjectOriginalPropertyName,        
                sObjectProperty,
               sObjectGUID, sValue, sBeforeValue);
            this.ctChangeType = ctChangeType;

            this.cpValue = confRepPropValue;
        }

        public ConfRepChanges(DateTime dtSession, 
                              ChangeType ctChangeType,
                              String sObjectType,
                              String sObjectProperty, 
                              String sObjectGUID,
                              String sValue, 
                              String sBeforeValue)
        {
            ConfRepPropertyValue confRepPropValue = new ConfRepPropertyValue(dtSession, sObjectType,
               sObjectProperty,
               sObjectGUID, sValue, sBeforeValue);
            this.ctChangeType = ctChangeType;

            this.cpValue = confRepPropValue;
        }

        public ConfRepChanges(ChangeType ctObjectChangeType, ConfRepPropertyValue adValue)
        {
            ctChangeType = ctObjectChangeType;
            cpValue = adValue;
        }

        /// <summary>
        /// ChangeType 0 is the enum's zero value, and the fresh value object keeps Value non-null
        /// until a caller replaces it.
        /// </summary>
        public ConfRepChanges()
        {
            ctChangeType = 0;
            cpValue = new ConfRepPropertyValue();
        }

        public ChangeType ObjectChangeType { get { return ctChangeType; } set { ctChangeType = value; } }
        public IConfRepPropertyValue Value { get { return cpValue; } set { cpValue = value; } }
    }
}

/*
 * A serializable copy of an AccessMaskFilter that stores its Mask and Condition as settable
 * properties. The AccessMaskFilter property builds a new filter from them on every get.
 */
using System;
using System.Xml.Serialization;
using System.Security;

using FSCRLib.FSAgent.Driver;
using DriverFilter.CommonTypes;

namespace FSCRLib.FSAgent.Driver
{
    [Serializable]
    public struct AccessMaskFilterWrapper
    {
        AccessMask mask;
        public DriverFilter.CommonTypes.AccessMask Mask
        {
            get { return mask; }
            set { mask = value; }
        }

        AccessMaskConditionWrapper condition;
        public AccessMaskConditionWrapper Condition
        {
            get { return condition; }
            set { condition = value; }
        }

        
        public AccessMaskFilterWrapper(DriverFilter.CommonTypes.AccessMaskFilter amf)
        {
            this.mask = amf.Mask;
            this.condition = amf.Condition;
        }

        /// <summary>
        /// XmlIgnore keeps the rebuilt filter out of XML output, so only Mask and Condition are
        /// serialized.
        /// </summary>
        [XmlIgnore]
        public AccessMaskFilter AccessMaskFilter
        {
            get
            {
                AccessMaskFilter amf = new AccessMaskFilter() { Condition = this.condition, Mask = this.mask };
                return amf;
            }
        }
    }
}

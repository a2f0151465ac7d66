using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace VimApi
{
    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "urn:vim25")]
    public class VirtualNVDIMMOption : VirtualDeviceOption
    {
        private LongOption capacityInMBField;

        private bool growableField;

        private bool hotGrowableField;

        private long granularityInMBField;

        public LongOption capacityInMB
        {
            get
            {
                return this.capacityInMBField;
            }
            set
            {
                this.capacityInMBField = value;
            }
        }

        public bool growable
        {
            get
            {
                return this.growableField;
            }
            set
            {
                this.growableField = value;
            }
        }

        public bool hotGrowable
        {
            get
            {
                return this.hotGrowableField;
            }
            set
            {
                this.hotGrowableField = value;
            }
        }

        public long granularityInMB
        {
            get
            {
                return this.granularityInMBField;
            }
            set
            {
                this.granularityInMBField = value;
            }
        }
    }
}

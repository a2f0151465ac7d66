using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;

namespace VimApi
{
    [Serializable]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "urn:vim25")]
    public class VirtualDiskSeSparseBackingOption : VirtualDeviceFileBackingOption
    {
        private ChoiceOption diskModeField;

        private BoolOption writeThroughField;

        private bool growableField;

        private bool hotGrowableField;

        private bool uuidField;

        private VirtualDiskDeltaDiskFormatsSupported[] deltaDiskFormatsSupportedField;

        public ChoiceOption diskMode
        {
            get
            {
                return this.diskModeField;
            }
            set
            {
                this.diskModeField = value;
            }
        }

        public BoolOption writeThrough
        {
            get
            {
                return this.writeThroughField;
            }
            set
            {
                this.writeThroughField = value;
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

        public bool uuid
        {
            get
            {
                return this.uuidField;
            }
            set
            {
                this.uuidField = value;
            }
        }

        [XmlElement("deltaDiskFormatsSupported")]
        public VirtualDiskDeltaDiskFormatsSupported[] deltaDiskFormatsSupported
        {
            get
            {
                return this.deltaDiskFormatsSupportedField;
            }
            set
            {
                this.deltaDiskFormatsSupportedField = value;
            }
        }
    }
}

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
    public class VirtualDiskSparseVer2BackingOption : VirtualDeviceFileBackingOption
    {
        private ChoiceOption diskModeField;

        private BoolOption splitField;

        private BoolOption writeThroughField;

        private bool growableField;

        private bool hotGrowableField;

        private bool uuidField;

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

        public BoolOption split
        {
            get
            {
                return this.splitField;
            }
            set
            {
                this.splitField = value;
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
    }
}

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
    public class VirtualDiskSparseVer1BackingOption : VirtualDeviceFileBackingOption
    {
        private ChoiceOption diskModesField;

        private BoolOption splitField;

        private BoolOption writeThroughField;

        private bool growableField;

        public ChoiceOption diskModes
        {
            get
            {
                return this.diskModesField;
            }
            set
            {
                this.diskModesField = value;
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
    }
}

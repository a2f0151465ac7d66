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
    public class VirtualMachineVMCIDeviceOptionFilterSpecOption : DynamicData
    {
        private ChoiceOption actionField;

        private ChoiceOption protocolField;

        private ChoiceOption directionField;

        private LongOption lowerDstPortBoundaryField;

        private LongOption upperDstPortBoundaryField;

        public ChoiceOption action
        {
            get
            {
                return this.actionField;
            }
            set
            {
                this.actionField = value;
            }
        }

        public ChoiceOption protocol
        {
            get
            {
                return this.protocolField;
            }
            set
            {
                this.protocolField = value;
            }
        }

        public ChoiceOption direction
        {
            get
            {
                return this.directionField;
            }
            set
            {
                this.directionField = value;
            }
        }

        public LongOption lowerDstPortBoundary
        {
            get
            {
                return this.lowerDstPortBoundaryField;
            }
            set
            {
                this.lowerDstPortBoundaryField = value;
            }
        }

        public LongOption upperDstPortBoundary
        {
            get
            {
                return this.upperDstPortBoundaryField;
            }
            set
            {
                this.upperDstPortBoundaryField = value;
            }
        }
    }
}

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
    public class VirtualMachineVMCIDeviceOption : VirtualDeviceOption
    {
        private BoolOption allowUnrestrictedCommunicationField;

        private VirtualMachineVMCIDeviceOptionFilterSpecOption filterSpecOptionField;

        private BoolOption filterSupportedField;

        public BoolOption allowUnrestrictedCommunication
        {
            get
            {
                return this.allowUnrestrictedCommunicationField;
            }
            set
            {
                this.allowUnrestrictedCommunicationField = value;
            }
        }

        public VirtualMachineVMCIDeviceOptionFilterSpecOption filterSpecOption
        {
            get
            {
                return this.filterSpecOptionField;
            }
            set
            {
                this.filterSpecOptionField = value;
            }
        }

        public BoolOption filterSupported
        {
            get
            {
                return this.filterSupportedField;
            }
            set
            {
                this.filterSupportedField = value;
            }
        }
    }
}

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
    public class VirtualVmxnet3VrdmaOption : VirtualVmxnet3Option
    {
        private ChoiceOption deviceProtocolField;

        public ChoiceOption deviceProtocol
        {
            get
            {
                return this.deviceProtocolField;
            }
            set
            {
                this.deviceProtocolField = value;
            }
        }
    }
}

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
    public class VirtualDiskDeltaDiskFormatsSupported : DynamicData
    {
        private string datastoreTypeField;

        private ChoiceOption deltaDiskFormatField;

        public string datastoreType
        {
            get
            {
                return this.datastoreTypeField;
            }
            set
            {
                this.datastoreTypeField = value;
            }
        }

        public ChoiceOption deltaDiskFormat
        {
            get
            {
                return this.deltaDiskFormatField;
            }
            set
            {
                this.deltaDiskFormatField = value;
            }
        }
    }
}

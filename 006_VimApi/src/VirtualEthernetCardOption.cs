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
    public class VirtualEthernetCardOption : VirtualDeviceOption
    {
        private ChoiceOption supportedOUIField;

        private ChoiceOption macTypeField;

        private BoolOption wakeOnLanEnabledField;

        private bool vmDirectPathGen2SupportedField;

        private bool vmDirectPathGen2SupportedFieldSpecified;

        private BoolOption uptCompatibilityEnabledField;

        public ChoiceOption supportedOUI
        {
            get
            {
                return this.supportedOUIField;
            }
            set
            {
                this.supportedOUIField = value;
            }
        }

        public ChoiceOption macType
        {
            get
            {
                return this.macTypeField;
            }
            set
            {
                this.macTypeField = value;
            }
        }

        public BoolOption wakeOnLanEnabled
        {
            get
            {
                return this.wakeOnLanEnabledField;
            }
            set
            {
                this.wakeOnLanEnabledField = value;
            }
        }

        public bool vmDirectPathGen2Supported
        {
            get
            {
                return this.vmDirectPathGen2SupportedField;
            }
            set
            {
                this.vmDirectPathGen2SupportedField = value;
            }
        }

        [XmlIgnore]
        public bool vmDirectPathGen2SupportedSpecified
        {
            get
            {
                return this.vmDirectPathGen2SupportedFieldSpecified;
            }
            set
            {
                this.vmDirectPathGen2SupportedFieldSpecified = value;
            }
        }

        public BoolOption uptCompatibilityEnabled
        {
            get
            {
                return this.uptCompatibilityEnabledField;
            }
            set
            {
                this.uptCompatibilityEnabledField = value;
            }
        }
    }
}

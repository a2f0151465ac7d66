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
    public class VirtualDiskOption : VirtualDeviceOption
    {
        private LongOption capacityInKBField;

        private StorageIOAllocationOption ioAllocationOptionField;

        private VirtualDiskOptionVFlashCacheConfigOption vFlashCacheConfigOptionField;

        public LongOption capacityInKB
        {
            get
            {
                return this.capacityInKBField;
            }
            set
            {
                this.capacityInKBField = value;
            }
        }

        public StorageIOAllocationOption ioAllocationOption
        {
            get
            {
                return this.ioAllocationOptionField;
            }
            set
            {
                this.ioAllocationOptionField = value;
            }
        }

        public VirtualDiskOptionVFlashCacheConfigOption vFlashCacheConfigOption
        {
            get
            {
                return this.vFlashCacheConfigOptionField;
            }
            set
            {
                this.vFlashCacheConfigOptionField = value;
            }
        }
    }

    [Serializable]
    [DesignerCategory("code")]
    [DebuggerStepThrough]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "urn:vim25")]
    public class StorageIOAllocationOption : DynamicData
    {
        private LongOption limitOptionField;

        private SharesOption sharesOptionField;

        public LongOption limitOption
        {
            get
            {
                return this.limitOptionField;
            }
            set
            {
                this.limitOptionField = value;
            }
        }

        public SharesOption sharesOption
        {
            get
            {
                return this.sharesOptionField;
            }
            set
            {
                this.sharesOptionField = value;
            }
        }
    }

    [Serializable]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [GeneratedCode("wsdl", "4.8.3928.0")]
    [XmlType(Namespace = "urn:vim25")]
    public class SharesOption : DynamicData
    {
        private IntOption sharesOptionField;

        private SharesLevel defaultLevelField;

        public IntOption sharesOption
        {
            get
            {
                return this.sharesOptionField;
            }
            set
            {
                this.sharesOptionField = value;
            }
        }

        public SharesLevel defaultLevel
        {
            get
            {
                return this.defaultLevelField;
            }
            set
            {
                this.defaultLevelField = value;
            }
        }
    }
}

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
    public class VirtualVideoCardOption : VirtualDeviceOption
    {
        private LongOption videoRamSizeInKBField;

        private IntOption numDisplaysField;

        private BoolOption useAutoDetectField;

        private BoolOption support3DField;

        private BoolOption use3dRendererSupportedField;

        private LongOption graphicsMemorySizeInKBField;

        private BoolOption graphicsMemorySizeSupportedField;

        public LongOption videoRamSizeInKB
        {
            get
            {
                return this.videoRamSizeInKBField;
            }
            set
            {
                this.videoRamSizeInKBField = value;
            }
        }

        public IntOption numDisplays
        {
            get
            {
                return this.numDisplaysField;
            }
            set
            {
                this.numDisplaysField = value;
            }
        }

        public BoolOption useAutoDetect
        {
            get
            {
                return this.useAutoDetectField;
            }
            set
            {
                this.useAutoDetectField = value;
            }
        }

        public BoolOption support3D
        {
            get
            {
                return this.support3DField;
            }
            set
            {
                this.support3DField = value;
            }
        }

        public BoolOption use3dRendererSupported
        {
            get
            {
                return this.use3dRendererSupportedField;
            }
            set
            {
                this.use3dRendererSupportedField = value;
            }
        }

        public LongOption graphicsMemorySizeInKB
        {
            get
            {
                return this.graphicsMemorySizeInKBField;
            }
            set
            {
                this.graphicsMemorySizeInKBField = value;
            }
        }

        public BoolOption graphicsMemorySizeSupported
        {
            get
            {
                return this.graphicsMemorySizeSupportedField;
            }
            set
            {
                this.graphicsMemorySizeSupportedField = value;
            }
        }
    }
}

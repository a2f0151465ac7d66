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
    public class VirtualKeyboardOption : VirtualDeviceOption
    {
    }
}

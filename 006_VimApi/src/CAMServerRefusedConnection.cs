namespace VimApi
{
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  public class CAMServerRefusedConnection : InvalidCAMServer
  {
  }
}

namespace VimApi
{
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class InvalidCollectorVersion : VimApi.MethodFault
  {
  }
}

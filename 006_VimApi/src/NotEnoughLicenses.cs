namespace VimApi
{

  /// <remarks/>
  [System.SerializableAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  public class NotEnoughLicenses : VimApi.RuntimeFault
  {
  }
}

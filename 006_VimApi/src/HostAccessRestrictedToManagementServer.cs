namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  public class HostAccessRestrictedToManagementServer : VimApi.NotSupported
  {
    private string managementServerField;

    /// <remarks/>
    public string managementServer
    {
      get
      {
        return this.managementServerField;
      }
      set
      {
        this.managementServerField = value;
      }
    }
  }
}

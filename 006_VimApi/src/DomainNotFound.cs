namespace VimApi
{
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.SerializableAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class DomainNotFound : VimApi.ActiveDirectoryFault
  {
    private string domainNameField;

    /// <remarks/>
    public string domainName
    {
      get
      {
        return this.domainNameField;
      }
      set
      {
        this.domainNameField = value;
      }
    }
  }
}

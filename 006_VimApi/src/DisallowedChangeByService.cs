namespace VimApi
{
  /// <remarks/>
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class DisallowedChangeByService : VimApi.RuntimeFault
  {
    private string serviceNameField;

    private string disallowedChangeField;

    /// <remarks/>
    public string serviceName
    {
      get
      {
        return this.serviceNameField;
      }
      set
      {
        this.serviceNameField = value;
      }
    }

    /// <remarks/>
    public string disallowedChange
    {
      get
      {
        return this.disallowedChangeField;
      }
      set
      {
        this.disallowedChangeField = value;
      }
    }
  }
}

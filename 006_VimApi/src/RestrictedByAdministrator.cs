namespace VimApi
{
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.SerializableAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class RestrictedByAdministrator : VimApi.RuntimeFault
  {
    private string detailsField;

    /// <remarks/>
    public string details
    {
      get
      {
        return this.detailsField;
      }
      set
      {
        this.detailsField = value;
      }
    }
  }
}

namespace VimApi
{
  /// <remarks/>
  [System.SerializableAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  public class DisallowedOperationOnFailoverHost : VimApi.RuntimeFault
  {
    private ManagedObjectReference hostField;

    private string hostnameField;

    /// <remarks/>
    public ManagedObjectReference host
    {
      get
      {
        return this.hostField;
      }
      set
      {
        this.hostField = value;
      }
    }

    /// <remarks/>
    public string hostname
    {
      get
      {
        return this.hostnameField;
      }
      set
      {
        this.hostnameField = value;
      }
    }
  }
}

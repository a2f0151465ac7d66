namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  public class InvalidCAMServer : VimApi.ActiveDirectoryFault
  {
    private string camServerField;

    /// <remarks/>
    public string camServer
    {
      get
      {
        return this.camServerField;
      }
      set
      {
        this.camServerField = value;
      }
    }
  }
}

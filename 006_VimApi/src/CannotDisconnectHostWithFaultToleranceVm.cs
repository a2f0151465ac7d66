namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  public class CannotDisconnectHostWithFaultToleranceVm : VimApi.VimFault
  {
    private string hostNameField;

    /// <remarks/>
    public string hostName
    {
      get
      {
        return this.hostNameField;
      }
      set
      {
        this.hostNameField = value;
      }
    }
  }
}

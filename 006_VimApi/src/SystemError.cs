namespace VimApi
{
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.SerializableAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  public class SystemError : VimApi.RuntimeFault
  {
    private string reasonField;

    /// <remarks/>
    public string reason
    {
      get
      {
        return this.reasonField;
      }
      set
      {
        this.reasonField = value;
      }
    }
  }
}

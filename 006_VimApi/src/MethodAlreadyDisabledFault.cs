namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  public class MethodAlreadyDisabledFault : VimApi.RuntimeFault
  {
    private string sourceIdField;

    /// <remarks/>
    public string sourceId
    {
      get
      {
        return this.sourceIdField;
      }
      set
      {
        this.sourceIdField = value;
      }
    }
  }
}

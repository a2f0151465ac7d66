namespace VimApi
{
  /// <remarks/>
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class InvalidProperty : VimApi.MethodFault
  {
    private string nameField;

    /// <remarks/>
    public string name
    {
      get
      {
        return this.nameField;
      }
      set
      {
        this.nameField = value;
      }
    }
  }
}

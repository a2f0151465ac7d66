namespace VimApi
{
  /// <remarks/>
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.SerializableAttribute()]
  public class UnexpectedFault : VimApi.RuntimeFault
  {
    private string faultNameField;

    private VimApi.LocalizedMethodFault faultField;

    /// <remarks/>
    public string faultName
    {
      get
      {
        return this.faultNameField;
      }
      set
      {
        this.faultNameField = value;
      }
    }

    /// <remarks/>
    public VimApi.LocalizedMethodFault fault
    {
      get
      {
        return this.faultField;
      }
      set
      {
        this.faultField = value;
      }
    }
  }
}

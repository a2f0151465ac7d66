namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  public class CannotMoveFaultToleranceVm : VimApi.VimFault
  {
    private string moveTypeField;

    private string vmNameField;

    /// <remarks/>
    public string moveType
    {
      get
      {
        return this.moveTypeField;
      }
      set
      {
        this.moveTypeField = value;
      }
    }

    /// <remarks/>
    public string vmName
    {
      get
      {
        return this.vmNameField;
      }
      set
      {
        this.vmNameField = value;
      }
    }
  }
}

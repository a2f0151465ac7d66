namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  public class ActiveDirectoryFault : VimApi.VimFault
  {
    private int errorCodeField;

    private bool errorCodeFieldSpecified;

    /// <remarks/>
    public int errorCode
    {
      get
      {
        return this.errorCodeField;
      }
      set
      {
        this.errorCodeField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool errorCodeSpecified
    {
      get
      {
        return this.errorCodeFieldSpecified;
      }
      set
      {
        this.errorCodeFieldSpecified = value;
      }
    }
  }
}

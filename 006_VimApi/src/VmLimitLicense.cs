namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  public class VmLimitLicense : VimApi.NotEnoughLicenses
  {
    private int limitField;

    /// <remarks/>
    public int limit
    {
      get
      {
        return this.limitField;
      }
      set
      {
        this.limitField = value;
      }
    }
  }
}

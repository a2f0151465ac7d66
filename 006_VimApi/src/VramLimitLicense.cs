namespace VimApi
{
  /// <remarks/>
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  public class VramLimitLicense : VimApi.NotEnoughLicenses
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

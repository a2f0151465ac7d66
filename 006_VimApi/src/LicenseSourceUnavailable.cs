namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  public class LicenseSourceUnavailable : VimApi.NotEnoughLicenses
  {
    private VimApi.LicenseSource licenseSourceField;

    /// <remarks/>
    public VimApi.LicenseSource licenseSource
    {
      get
      {
        return this.licenseSourceField;
      }
      set
      {
        this.licenseSourceField = value;
      }
    }
  }
}

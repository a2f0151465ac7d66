namespace VimApi
{
  /// <remarks/>
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  public class LocalLicenseSource : VimApi.LicenseSource
  {
    private string licenseKeysField;

    /// <remarks/>
    public string licenseKeys
    {
      get
      {
        return this.licenseKeysField;
      }
      set
      {
        this.licenseKeysField = value;
      }
    }
  }
}

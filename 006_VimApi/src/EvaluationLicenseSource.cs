namespace VimApi
{
  /// <remarks/>
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class EvaluationLicenseSource : VimApi.LicenseSource
  {
    private long remainingHoursField;

    private bool remainingHoursFieldSpecified;

    /// <remarks/>
    public long remainingHours
    {
      get
      {
        return this.remainingHoursField;
      }
      set
      {
        this.remainingHoursField = value;
      }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlIgnoreAttribute()]
    public bool remainingHoursSpecified
    {
      get
      {
        return this.remainingHoursFieldSpecified;
      }
      set
      {
        this.remainingHoursFieldSpecified = value;
      }
    }
  }
}

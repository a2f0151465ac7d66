namespace VimApi
{
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.SerializableAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  public class ThirdPartyLicenseAssignmentFailed : VimApi.RuntimeFault
  {
    private ManagedObjectReference hostField;

    private string moduleField;

    private string reasonField;

    /// <remarks/>
    public ManagedObjectReference host
    {
      get
      {
        return this.hostField;
      }
      set
      {
        this.hostField = value;
      }
    }

    /// <remarks/>
    public string module
    {
      get
      {
        return this.moduleField;
      }
      set
      {
        this.moduleField = value;
      }
    }

    /// <remarks/>
    public string reason
    {
      get
      {
        return this.reasonField;
      }
      set
      {
        this.reasonField = value;
      }
    }
  }
}

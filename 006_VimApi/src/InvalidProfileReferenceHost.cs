namespace VimApi
{
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  public class InvalidProfileReferenceHost : VimApi.RuntimeFault
  {
    private string reasonField;

    private ManagedObjectReference hostField;

    private ManagedObjectReference profileField;

    private string profileNameField;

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
    public ManagedObjectReference profile
    {
      get
      {
        return this.profileField;
      }
      set
      {
        this.profileField = value;
      }
    }

    /// <remarks/>
    public string profileName
    {
      get
      {
        return this.profileNameField;
      }
      set
      {
        this.profileNameField = value;
      }
    }
  }
}

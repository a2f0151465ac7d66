namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  public class CannotEnableVmcpForCluster : VimApi.VimFault
  {
    private ManagedObjectReference hostField;

    private string hostNameField;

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
    public string hostName
    {
      get
      {
        return this.hostNameField;
      }
      set
      {
        this.hostNameField = value;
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

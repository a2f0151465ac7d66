namespace VimApi
{
  /// <remarks/>
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  public class NoPermission : VimApi.SecurityError
  {
    private ManagedObjectReference objectField;

    private string privilegeIdField;

    /// <remarks/>
    public ManagedObjectReference @object
    {
      get
      {
        return this.objectField;
      }
      set
      {
        this.objectField = value;
      }
    }

    /// <remarks/>
    public string privilegeId
    {
      get
      {
        return this.privilegeIdField;
      }
      set
      {
        this.privilegeIdField = value;
      }
    }
  }
}

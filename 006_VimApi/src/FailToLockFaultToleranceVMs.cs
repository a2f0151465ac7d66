namespace VimApi
{
  /// <remarks/>
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.SerializableAttribute()]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  public class FailToLockFaultToleranceVMs : VimApi.RuntimeFault
  {
    private string vmNameField;

    private ManagedObjectReference vmField;

    private ManagedObjectReference alreadyLockedVmField;

    /// <remarks/>
    public string vmName
    {
      get
      {
        return this.vmNameField;
      }
      set
      {
        this.vmNameField = value;
      }
    }

    /// <remarks/>
    public ManagedObjectReference vm
    {
      get
      {
        return this.vmField;
      }
      set
      {
        this.vmField = value;
      }
    }

    /// <remarks/>
    public ManagedObjectReference alreadyLockedVm
    {
      get
      {
        return this.alreadyLockedVmField;
      }
      set
      {
        this.alreadyLockedVmField = value;
      }
    }
  }
}

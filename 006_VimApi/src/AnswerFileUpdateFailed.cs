namespace VimApi
{
  /// <remarks/>
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  public class AnswerFileUpdateFailed : VimApi.VimFault
  {
    private AnswerFileUpdateFailure[] failureField;

    /// <remarks/>
    [System.Xml.Serialization.XmlElementAttribute("failure")]
    public AnswerFileUpdateFailure[] failure
    {
      get
      {
        return this.failureField;
      }
      set
      {
        this.failureField = value;
      }
    }
  }
}

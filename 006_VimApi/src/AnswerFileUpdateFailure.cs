namespace VimApi
{
  /// <remarks/>
  [System.SerializableAttribute()]
  [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "4.8.3928.0")]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
  [System.Xml.Serialization.XmlTypeAttribute(Namespace = "urn:vim25")]
  public class AnswerFileUpdateFailure : VimApi.DynamicData
  {
    private ProfilePropertyPath userInputPathField;

    private VimApi.LocalizableMessage errMsgField;

    /// <remarks/>
    public ProfilePropertyPath userInputPath
    {
      get
      {
        return this.userInputPathField;
      }
      set
      {
        this.userInputPathField = value;
      }
    }

    /// <remarks/>
    public VimApi.LocalizableMessage errMsg
    {
      get
      {
        return this.errMsgField;
      }
      set
      {
        this.errMsgField = value;
      }
    }
  }
}

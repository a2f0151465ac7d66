using System.ComponentModel;

  /// <summary> 
  /// Cancelable event arguments that carry a text. 
  /// </summary>
  public sealed class TextCancelEventArgs : CancelEventArgs 
  {
    /// <summary>
    /// Null until SetText is called, so GetText returns null for a fresh instance.
    /// </summary>
    private string ErrorMessageToShow = null;

    /// <summary>
    /// default constructor 
    /// </summary> 
    public TextCancelEventArgs() : base()
    {
    }

    /// <summary>
    /// return the text.
    /// </summary>
    /// <returns></returns>
    public string GetText()
    {
      string Result = this.ErrorMessageToShow;
      return Result;
    }
    /// <summary>
    /// Set the text 
    /// </summary>
    /// <param name="strErrorMessageToShow"></param>
    public void SetText(string strErrorMessageToShow)
    {
      // Any value, null included, is kept as given; setting the text does not set Cancel.
      this.ErrorMessageToShow = strErrorMessageToShow;
    }
  }

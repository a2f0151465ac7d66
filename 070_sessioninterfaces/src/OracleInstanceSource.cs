using System;

namespace 
sessioninterfaces
. 
ComputerCollectionTypes{
  [Serializable]
/// <summary>
/// Specifies a target Oracle instance by name.
/// </summary>
public  partial class OracleInstanceSource:NameSource
{
    /// <summary>
    /// Looked up once, when the type is first used, and shared by every instance. Later changes to
    /// the localized text are not picked up.
    /// </summary>
    private static string hintText = LocalizedStrings.GetLocalizedText();

    /// <summary>
    /// Gets or sets a value indicating whether to use specific credentials.
    /// </summary>
    /// <value><c>true</c> if use custom account; otherwise, <c>false</c>.</value>
    public bool  UseCustomAccount{get;set;}

    /// <summary>
    /// Gets or sets the account name.
    /// </summary>
    /// <value>The account name.</value>
    public string  AccountName{get;set;}

    /// <summary>
    /// Gets or sets the account password.
    /// </summary>
    /// <value>The account password.</value>
    public string  AccountPassword{get;set;}

    public 
override bool Validate(out string str){

  bool isValid = !string.IsNullOrEmpty(Name);

  // An empty message goes with a valid result. A null or empty Name fails, but a name of only
  // spaces passes.
  str = isValid ? string.Empty:LocalizedStrings.GetLocalizedLabel();

  return isValid;

}
public  OracleInstanceSource(string name)
{Name=name;}

public 
override object Clone(){

  // Copies all four settings, the credentials included, so the copy can be edited without changing
  // this source.
  OracleInstanceSource oracleSource = new OracleInstanceSource

  {
    Name = Name,
UseCustomAccount=UseCustomAccount,

 AccountName=AccountName,
 
AccountPassword=AccountPassword

  };

  return oracleSource;

}

public  override string Hint{get{return
hintText
;}}

public  override string SourceTypeName{get{return string.Empty;}}

  }

}

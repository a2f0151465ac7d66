/*
 * Serializable AleException subtype for denied-access errors. Both constructors only pass the
 * message and the optional inner exception to the base.
 */
namespace Ellavan.ALE.Infrastructure.API
{
  using System;

  [Serializable]
  public class AccessIsDeniedException : AleException
  {
    public static readonly string CommonMessage = "Please, check SQL Server and/or Network Account permissions";

    public AccessIsDeniedException(string message)
      : base(message)
    {
    }

    public AccessIsDeniedException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}

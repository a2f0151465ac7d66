namespace Ellavan.ALE.Infrastructure.API
{
  using System;

  /// <summary>
  /// Data seen at run time (an event, a host entry) is not in the form the code expects.
  /// </summary>
  [Serializable]
  public class UnexpectedBehaviorException : AleException
  {
    public UnexpectedBehaviorException(string message)
      : base(message)
    {
    }

    public UnexpectedBehaviorException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}

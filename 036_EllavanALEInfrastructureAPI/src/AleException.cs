namespace Ellavan.ALE.Infrastructure.API
{
  using System;

  /// <summary>
  /// Base of the examiner's own failures; its message is meant to be shown to the user.
  /// </summary>
  [Serializable]
  public class AleException : Exception
  {
    public AleException()
    {
    }

    public AleException(string message)
      : base(message)
    {
    }

    public AleException(string message, Exception innerException)
      : base(message, innerException)
    {
    }
  }
}

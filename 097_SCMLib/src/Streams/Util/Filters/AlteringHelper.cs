namespace SCMLib.Streams.Util.Filters
{
  internal static class AlteringHelper
  {
    /// <summary>
    /// A new array is made on each call.
    /// </summary>
    public static System.Collections.Generic.IEnumerable<TResult> GetEmptyResult<TResult>()
    {
      return (System.Collections.Generic.IEnumerable<TResult>) new TResult[0];
    }

    public static System.Collections.Generic.IEnumerable<TResult> GetTrivialResult<TResult>(
        TResult item)
    {
      return (System.Collections.Generic.IEnumerable<TResult>) new TResult[1]
      {
        item
      };
    }
  }
}

/*
 * Turns exception chains into readable text, and walks inner exceptions to find an AleException or
 * the innermost exception.
 */
namespace Ellavan.ALE.Infrastructure.API.Extensions
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  public static class ExceptionExtensions
  {
    public static string MakeErrorMessage(this Exception error, string errorDelimeter = " ")
    {
      // An AggregateException switches to the multi-line format below, so the delimiter is not
      // used for it.
      if (error is AggregateException aggregate)
      {
        return MakeErrorMessage(aggregate);
      }

      var builder = new StringBuilder();
      var errorsSet = new HashSet<string>();
      for (; error != null; error = error.InnerException)
      {
        if (builder.Length > 0)
        {
          builder.Append(errorDelimeter);
        }

        var current = error.Message.TrimEnd();
        // Each message is kept once and ends with a period. For example, "Failed" followed by
        // "Timeout." gives "Failed. Timeout.".
        if (errorsSet.Add(current))
        {
          builder.Append(current);
          if (current.Length > 0 && (current.Last() != '.'))
          {
            builder.Append('.');
          }
        }
      }

      return builder.ToString();
    }

    public static string MakeErrorMessage(this AggregateException error)
    {
      var builder = new StringBuilder();
      var errorsSet = new HashSet<string>();
      builder.AppendLine(error.Message);

      // Flatten gathers the exceptions of nested aggregates into one list. Each distinct message
      // gets its own indented line under the top message.
      var exceptions = error.Flatten().InnerExceptions;
      foreach (var item in exceptions)
      {
        var current = item.Message.TrimEnd();
        if (errorsSet.Add(current))
        {
          builder.AppendLine("    " + current);
        }
      }

      return builder.ToString();
    }

    public static AleException ExtractAleException(this Exception ex)
    {
      if (ex != null)
      {
        if (ex is AleException aleException)
        {
          return aleException;
        }
        
        return ExtractAleException(ex.InnerException);
      }

      return null;
    }

    /// <summary>
    /// Follows InnerException to the end of the chain. The argument must not be null.
    /// </summary>
    public static Exception ExtractLowestException(this Exception ex)
    {
      if (ex.InnerException == null)
      {
        return ex;
      }

      return ExtractLowestException(ex.InnerException);
    }
  }
}

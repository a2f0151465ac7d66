/*
 * Wraps an exception thrown while running a database command and records a printable form of that
 * command. The constructor keeps the original exception and formats the command through
 * DbCommandHelper. Each overridden member forwards to the wrapped exception, so Message,
 * StackTrace, Data and ToString describe the original failure.
 */
using System;
using System.Collections;
using System.Data;
using System.Runtime.Serialization;
using Ellavan.SQLA.Library.Helpers;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
  public class SqlCommandException : Exception
  {
    private readonly Exception _exception;
    private readonly string _commandText;

    /// <summary>
    /// ex must not be null, because ex.Message is read before the body runs. cmd may be null.
    /// </summary>
    public SqlCommandException(Exception ex, IDbCommand cmd)
      : base(ex.Message, ex.InnerException)
    {
      _exception = ex;
      _commandText = GetCommandText(cmd);
    }

    private string GetCommandText(IDbCommand x)
    {
      // A null command, or one with null CommandText, gives an empty string instead of reaching
      // the formatter.
      return x == null || x.CommandText == null ? string.Empty : DbCommandHelper.GetSqlCmdText(x);
    }

    public string CommandText => _commandText;

    public override string Message => _exception.Message;

    public override IDictionary Data => _exception.Data;

    public override string StackTrace => _exception.StackTrace;

    public override string HelpLink { get { return _exception.HelpLink; } set { _exception.HelpLink = value; } }

    public override string Source { get { return _exception.Source; } set { _exception.Source = value; } }

    public override Exception GetBaseException() => _exception.GetBaseException();

    public override void GetObjectData(SerializationInfo info, StreamingContext context) => _exception.GetObjectData(info, context);

    public override int GetHashCode() => _exception.GetHashCode();

    public override string ToString() => _exception.ToString();
  }
}

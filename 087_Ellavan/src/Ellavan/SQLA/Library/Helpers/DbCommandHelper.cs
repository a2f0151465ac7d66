/*
 * Formats a command and its parameters as one readable string, such as <Command: "text"> with a
 * bracketed name, type and value line per parameter. A null parameter value prints as empty.
 */
using System.Collections;
using System.Data;
using System.Text;

namespace Ellavan.SQLA.Library.Helpers
{
  public static class DbCommandHelper
  {
    public static string GetSqlCmdText(IDbCommand cmd)
    {
      StringBuilder stringBuilder = new StringBuilder();
      stringBuilder.Append('<');
      stringBuilder.Append("Command: \"" + cmd.CommandText + "\"");
      foreach (IDataParameter parameter in (IEnumerable) cmd.Parameters)
        stringBuilder.Append($"\r\nParameter:[name={parameter.ParameterName}; type={(object) parameter.DbType}; value={parameter.Value?.ToString()}]\r\n");
      stringBuilder.Append('>');
      return stringBuilder.ToString();
    }
  }
}

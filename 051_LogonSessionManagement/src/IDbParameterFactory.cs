/*
 * Declares one method that builds a DbParameter from a parameter name and value.
 */
using System.Data.Common;

internal interface IDbParameterFactory
{
    DbParameter CreateParameter(string name, object value);
}

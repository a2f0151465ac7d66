using System.Collections.Generic;

/// <summary>
/// A database found for an audit rule, with the objects ("schema.table") the rule audits in it.
/// </summary>
internal sealed class DatabaseResult : TaskOptions
{
    private readonly HashSet<string> objectNames = new HashSet<string>();

    public HashSet<string> GetObjectNames()
    {
        return objectNames;
    }
}

/*
 * Turns one row of a SqlDataReader into TreeNode entries by dispatching on the row's object-type
 * column. The type is lowercased, then the name and cleaned details are read. The first resource
 * string in the if/else chain that equals the type selects one IRowQuery builder, and that
 * builder's QueryRows produces the result. A row with an empty or unrecognised type yields an
 * empty list, never null.
 */
using System.Collections.Generic;
using System.Data.SqlClient;

internal sealed class ObjectEntryCollector : IRowReader
{
    public List<TreeNode> ReadRows(SqlDataReader dataReader, string dbName)
    {
        IRowQuery builder = null;
        // A DBNull column turns into an empty string here and takes the early return below.
        // Because the value is lowercased before the == comparisons, a resource value containing
        // uppercase letters could never match.
        string objectType = dataReader[ResourceStrings2.GetString(-49770962)].ToString().ToLower();
        if (string.IsNullOrEmpty(objectType))
        {
            // Returning here means the name and details columns are not read for rows without a
            // type.
            return new List<TreeNode>();
        }

        string objectName = dataReader[ResourceStrings2.GetString(-49770951)].ToString();
        // Details are cleaned once here, so every builder receives the same cleaned text.
        string details = TextUtilities.CleanText(dataReader[ResourceStrings2.GetString(-49770998)].ToString());

        // The branches are tested top to bottom and the first equal string wins. If two resource
        // strings were equal, the later branch could not be reached.
        if (objectType == ResourceStrings2.GetString(-49770981))
            builder = new SchemaBuilder();
        else if (objectType == ResourceStrings2.GetString(-49770754))
            builder = new ObjectEntryFactory();
        else if (objectType == ResourceStrings2.GetString(-49770786))
            builder = new ServerRoleBuilder();
        else if (objectType == ResourceStrings2.GetString(-49770820))
            builder = new EntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49770879))
            builder = new ProcedureEntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49770863))
            builder = new AssemblyEntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771166))
            builder = new UserBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771187))
            builder = new ApplicationRoleBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771175))
            builder = new DatabaseRoleEntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771227))
            builder = new AgentJobStepEntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771216))
            builder = new SchemaOwnerBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771240))
            builder = new AgentJobEntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771040))
            builder = new DetailedItemBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771061))
            builder = new ServerRoleEntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771089))
            builder = new RoleEntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771085))
            builder = new ServerRoleEntryBuilderAlt();
        else if (objectType == ResourceStrings2.GetString(-49771111))
            builder = new DatabaseEntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771424))
            builder = new SimpleItemBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771445))
            builder = new FallbackEntryBuilder();
        else if (objectType == ResourceStrings2.GetString(-49771438))
            builder = new ViewBuilder();

        // An unmatched type gives an empty list rather than null, just like an empty type.
        if (builder == null)
        {
            return new List<TreeNode>();
        }
        // The builder gets the caller's dbName plus this row's name and cleaned details.
        return builder.QueryRows(dbName, objectName, details);
    }
}

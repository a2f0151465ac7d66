/*
 * Static helpers that turn data reader rows and raw column values into strings for snapshot
 * records. Date conversion catches its own failures and returns an empty string, while the other
 * helpers let reader and null errors pass to the caller.
 */
using System;
using System.Data;
using System.Diagnostics;

internal static class DateConverter
{
    public static string ToDateString(object val)
    {
        Exception constatntTxReadException = null;
        var constatntTx = String.Empty;
        try
        {
            // Null, DBNull and values whose text is empty all give the empty string without any
            // conversion being tried.
            if (val != null && (val != DBNull.Value) && val.ToString().Length > 0)
                constatntTx = Ellavan.SQLA.Common.Utils.Repository_Utils.DateTimeToString(Convert.ToDateTime(val));
        }
        catch (Exception ex)
        {
            // A failure while converting or formatting is logged as a warning instead of thrown,
            // and the empty string is returned.
            constatntTxReadException = ex;
            Trace.TraceWarning("Cannot convert to DateTime String : " + val.ToString() + Environment.NewLine + constatntTxReadException.ToString());
        }
        return constatntTx;
    }

    public static string EqualsLiteralText(String encryption)
    {
        // Returns the text "True" or "False"; a null argument throws because Equals is called on
        // it.
        return encryption.Equals(ResourceStrings2.GetString(-49784643)).ToString();
    }

    public static String DescribeRecord(IDataReader dataReader)
    {
        // Column names and the text between the values both come from resource strings. Each value
        // is read with ToString, so a DBNull column adds an empty string.
        String line = ResourceStrings2.GetString(-49781308) + dataReader[ResourceStrings2.GetString(-49781289)].ToString() +
            ResourceStrings2.GetString(-49797470) + dataReader[ResourceStrings2.GetString(-49781344)].ToString() +
            ResourceStrings2.GetString(-49781363) + dataReader[ResourceStrings2.GetString(-49781345)].ToString() +
            ResourceStrings2.GetString(-49781656) + dataReader[ResourceStrings2.GetString(-49781664)].ToString() +
            ResourceStrings2.GetString(-49781656) + dataReader[ResourceStrings2.GetString(-49782297)].ToString() +
            ResourceStrings2.GetString(-49782354);
        return line;
    }

    public static String FormatRecordKey(IDataReader dataReader)
    {
        return dataReader["owner_name"].ToString() + ResourceStrings2.GetString(-49800377) + dataReader["object_name"].ToString();
    }
}

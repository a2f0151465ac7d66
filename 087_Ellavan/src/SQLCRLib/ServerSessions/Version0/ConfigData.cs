/*
 * Version0 enums for report format, DML row limit and rule type; these need casts to convert to
 * the same-named enums in other namespaces.
 */
using System.Xml.Serialization;
using System.Data.SqlClient;
using System.Data.SqlTypes;



namespace SQLCRLib.ServerSessions.Version0 {
	public enum ReportResultType
	{
		HTML,
		CSV
	}

    public enum DMLAuditMaximumRows {
        Row10,
        Row100,
        Row1000,
        RowAll
    }

    public enum DMLRuleType {
        Include,
        Exclude
    }
}

/*
 * Runs one query against a server and turns each returned row into one or more '#'-delimited text
 * lines written to a StreamWriter. ExecuteAndWrite opens the connection, holds the SqlCommand and
 * SqlDataReader in fields, and picks a row loop by traceLogType. The All loop handles both the
 * statement text and the event columns of each row, the Default loop handles only two statement
 * prefixes, and the Filtered loop writes the TreeNodes an ObjectEntryCollector builds from each
 * row. Every line is built in the shared _strBuilder by AppendHeader followed by AppendDetails,
 * and FlushLine emits it. AppendDetails also reads columns from _reader, so formatting must finish
 * before the next Read.
 */
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Library.DatabaseManagment;
using Ellavan.SQLA.Library.SQLSnapshot.Common;
using Ellavan.SQLA.Library.SQLTrace;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using AD_Utils = PrivaLio.AD_Utils;

/// <summary>
/// Per-run state lives in instance fields (reader, command and line buffer), so two ExecuteAndWrite
/// calls on one instance at the same time would overwrite each other's reader and buffer. Callers
/// configure the run through the public fields before calling.
/// </summary>
internal sealed class SnapshotScriptWriter
{
	/// <summary>
	/// Chooses the row loop in ExecuteAndWrite: All, Filtered, or any other value, which falls
	/// through to the Default loop. The constructor sets it, but it is public and can be changed
	/// between calls.
	/// </summary>
	public TraceLogType traceLogType;

	public string hostName;

	public string loginName;

	public string applicationName;

	public string databaseName;

	public string objectName;

	public string eventText;

	/// <summary>
	/// Starts every path string built here and is passed to ObjectEntryCollector.ReadRows in the
	/// Filtered loop. A null value joins as an empty string, so paths would then begin with the
	/// separator that follows it.
	/// </summary>
	public string serverName;

	/// <summary>
	/// Hours that ConvertLocalToUtc subtracts from each parsed time before ToUniversalTime. A
	/// positive value moves times earlier and a negative one moves them later. At zero, only the
	/// ToUniversalTime step changes the time.
	/// </summary>
	public int timeZoneOffsetHours;

	/// <summary>
	/// Buffer for the line being built. AppendHeader and AppendField append to it, and FlushLine
	/// writes it and replaces it. The All and Default loops also replace it at the start of each
	/// row, and WriteNodes does so in the Filtered loop, so text never carries from one row into
	/// the next.
	/// </summary>
	private StringBuilder _strBuilder;

	public int rowCount;

	/// <summary>
	/// Command for the current query. ExecuteAndWrite sets it to null once the row loop returns or
	/// fails.
	/// </summary>
	private SqlCommand _command;

	/// <summary>
	/// Current result set. Every Process, Write and AppendDetails method reads columns from it by
	/// name, so each one depends on Read having returned true for the row being handled.
	/// </summary>
	private SqlDataReader _reader;

	/// <summary>
	/// Only the log type is set here. serverName and timeZoneOffsetHours keep their defaults, null
	/// and 0, until assigned through the public fields.
	/// </summary>
	public SnapshotScriptWriter(TraceLogType type)
	{
		traceLogType = type;
	}

	/// <summary>
	/// Opens a connection for itemNode, runs queryText, streams the rows to writer through the loop
	/// that traceLogType selects, then closes the reader. The using block disposes the connection
	/// wrapper on success and on failure. An exception from opening, executing or a row loop is
	/// traced with itemNode's text, the reader is closed, and the exception is rethrown. Most
	/// per-row failures are caught inside the row loops and never reach this catch.
	/// </summary>
	public void ExecuteAndWrite(IServer itemNode, string queryText, ref StreamWriter writer, ConnectionFactory connFactory)
	{
		using (ISqlConnectionWrapper sqlConnectionWrapper = connFactory.CreateConnection(itemNode))
		{
			try
			{
				sqlConnectionWrapper.Open();
				_command = new SqlCommand(queryText, sqlConnectionWrapper.SqlConnection);
				// CommandTimeout is in seconds, so a slow query gets ten minutes before
				// ExecuteReader or a later Read gives up with a timeout exception.
				_command.CommandTimeout = 600;
				_reader = _command.ExecuteReader();
				// Only All and Filtered are tested by name. Every other TraceLogType value takes
				// the Default loop.
				if (traceLogType == TraceLogType.All)
					ProcessAllChanges(ref writer);
				else if (traceLogType == TraceLogType.Filtered)
					ProcessFilteredChanges(ref writer);
				else
					ProcessDefaultChanges(ref writer);
				_command = null;
				// The reader is closed only after the chosen loop has consumed all rows. Closing
				// it earlier would end the loop's Read calls.
				_reader.Close();
				_reader.Dispose();
			}
			catch (Exception ex)
			{
				// itemNode may be null here. The null-conditional call turns it into an empty
				// prefix, so the catch does not raise a second exception while building the
				// message.
				System.Diagnostics.Trace.TraceError(itemNode?.ToString() + ResourceStrings2.GetString(-49759384) + ex.ToString());
				_command = null;
				// Covers a failure before ExecuteReader on a new instance, where the field was
				// never assigned and Close would throw.
				if (_reader != null)
				{
					_reader.Close();
					_reader.Dispose();
				}
				// A bare throw keeps the original stack trace for the caller after cleanup.
				throw;
			}
		}
	}

	/// <summary>
	/// For each row, a fresh buffer first gets the records derived from the statement text,
	/// FlushLine writes them, and then ProcessTraceEvent adds records from the event columns. A row
	/// can therefore produce lines from both sources, from one, or from neither when both return
	/// early. Exceptions from either step are caught without logging. The FlushLine after the try
	/// always runs, and the loop moves on to the next row.
	/// </summary>
	private void ProcessAllChanges(ref StreamWriter writer)
	{
		while (_reader.Read())
		{
			// A new builder per row keeps anything left from a failed previous row out of this
			// row's first line.
			_strBuilder = new StringBuilder();
			try
			{
				// The bool result is not read here. A statement that matches no handler simply
				// leaves the buffer empty.
				ProcessStatement(ref writer);
				// Separates the statement records from the event records. Without it, the last
				// statement record and the first event record would run together on one line.
				FlushLine(writer);
				ProcessTraceEvent(ref writer);
			}
			catch
			{
			}
			// Writes the last pending record of the row. The Process and Write methods flush only
			// between their own records and leave the final one in the buffer for this call.
			FlushLine(writer);
		}
	}

	/// <summary>
	/// Looks only at the statement text of each row, through ProcessDefaultStatement, and writes at
	/// most one line per row. A failure is traced, the buffer is still flushed, and the next row is
	/// read.
	/// </summary>
	private void ProcessDefaultChanges(ref StreamWriter writer)
	{
		while (_reader.Read())
		{
			// A fresh buffer per row, as in the All loop, so each row starts a new line.
			_strBuilder = new StringBuilder();
			try
			{
				ProcessDefaultStatement(writer);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(ResourceStrings2.GetString(-49759372), ex);
			}
			// Empty when ProcessDefaultStatement matched nothing. FlushLine then writes no line,
			// so unmatched rows leave no blank lines.
			FlushLine(writer);
		}
	}

	/// <summary>
	/// One ObjectEntryCollector turns each row into TreeNodes, with serverName passed along, and
	/// each node becomes one line. The collector is created once for the whole result set, so any
	/// state it keeps carries across rows. A failing row is traced and skipped. Because WriteNodes
	/// starts from a new buffer, nothing buffered for a failed row reaches the next one.
	/// </summary>
	private void ProcessFilteredChanges(ref StreamWriter writer)
	{
		IRowReader rowReader = new ObjectEntryCollector();
		while (_reader.Read())
		{
			try
			{
				// ReadRows receives the live reader positioned on the current row. It must not
				// advance the reader, or the outer Read loop would skip rows.
				List<TreeNode> nodes = rowReader.ReadRows(_reader, serverName);
				WriteNodes(nodes, writer);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(ResourceStrings2.GetString(-49759406) + ex);
			}
		}
	}

	/// <summary>
	/// Builds records from the event columns of the current row. It picks a branch by comparing
	/// eventType with a series of fixed strings; an empty eventType, or one that matches no branch,
	/// writes nothing. Each branch builds a header and a path from serverName, database, schema and
	/// name, then calls AppendDetails with the type and action strings for that kind of object.
	/// Branches that describe two related objects flush between them, and the last record stays
	/// buffered for ProcessAllChanges to flush.
	/// </summary>
	private void ProcessTraceEvent(ref StreamWriter writer)
	{
		string eventType = _reader[ResourceStrings2.GetString(-49759425)].ToString();
		if (string.IsNullOrEmpty(eventType))
		{
			return;
		}
		// All six columns are read before any branch is chosen. A column missing from the result
		// set therefore throws here for every event type, even one whose branch never uses it.
		string database = _reader[ResourceStrings2.GetString(-49770951)].ToString();
		// Only text passes through TextUtilities.CleanText. The other values come straight from
		// ToString, which gives an empty string for DBNull.
		string text = TextUtilities.CleanText(_reader[ResourceStrings2.GetString(-49770998)].ToString());
		string subType = _reader[ResourceStrings2.GetString(-49759474)].ToString();
		string objectType = _reader[ResourceStrings2.GetString(-49759462)].ToString();
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();

		// The first branch needs non-empty text and writes a single database-level alter record
		// with text as the detail.
		if (eventType == ResourceStrings2.GetString(-49759244))
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			// The header is the database segment alone, and the path is serverName plus the
			// database name. Other database-level records in this class use the same shape.
			AppendHeader(ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354), serverName + ResourceStrings2.GetString(-49780101) + database);
			AppendDetails(database, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772086), text);
		}
		else if (eventType == ResourceStrings2.GetString(-49759282))
		{
			// In this branch the action string is fixed, and objectType only chooses the header,
			// path and type strings. An objectType outside the listed values writes nothing.
			if (objectType == ResourceStrings2.GetString(-49759638))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759515) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779437), ResourceStrings2.GetString(-49772086));
			}
			else if (objectType == ResourceStrings2.GetString(-49759617))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759500) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), ResourceStrings2.GetString(-49772086));
			}
			else if (objectType == ResourceStrings2.GetString(-49759632))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759548) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779108) + schema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779370), ResourceStrings2.GetString(-49772086));
			}
			else if (objectType == ResourceStrings2.GetString(-49759675) || objectType == ResourceStrings2.GetString(-49759655) || objectType == ResourceStrings2.GetString(-49759699) || objectType == ResourceStrings2.GetString(-49759711) || objectType == ResourceStrings2.GetString(-49759691) || objectType == ResourceStrings2.GetString(-49759735) || objectType == ResourceStrings2.GetString(-49759715) || objectType == ResourceStrings2.GetString(-49759727))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759575) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759564) + name);
				AppendDetails(name, ResourceStrings2.GetString(-49778814), ResourceStrings2.GetString(-49772086));
			}
		}
		else if (eventType == ResourceStrings2.GetString(-49759296))
		{
			// name passes through TraceCollector.RemoveString before use. If the result is empty,
			// the event ends with no record.
			string createdDatabase = TraceCollector.RemoveString(name);
			if (string.IsNullOrEmpty(createdDatabase))
			{
				return;
			}
			// This uses the same login-level header, path and detail as ProcessCreateLogin's
			// second record. A login seen here and a login seen in statement text therefore
			// produce matching lines.
			AppendHeader(ResourceStrings2.GetString(-49759616) + createdDatabase + ResourceStrings2.GetString(-49782354), serverName + ResourceStrings2.GetString(-49759593) + createdDatabase + ResourceStrings2.GetString(-49802220));
			AppendDetails(createdDatabase, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49773909));
		}
		else if (eventType == ResourceStrings2.GetString(-49759270))
		{
			// login and target come from two other columns and are cleaned with RemoveString. Only
			// an empty login stops the branch, so an empty target still yields a second record
			// whose header and path end in an empty value.
			string login = TraceCollector.RemoveString(_reader[ResourceStrings2.GetString(-49759874)].ToString());
			string target = TraceCollector.RemoveString(_reader[ResourceStrings2.GetString(-49759932)].ToString());
			if (string.IsNullOrEmpty(login))
			{
				return;
			}
			// detail starts from a fixed prefix and gains one of two suffixes when subType
			// matches; any other subType keeps the bare prefix. The first record appends target to
			// detail and the second appends login, so each side names the other.
			string detail = ResourceStrings2.GetString(-49759915);
			if (subType == ResourceStrings2.GetString(-49784643))
			{
				detail += ResourceStrings2.GetString(-49759967);
			}
			else if (subType == ResourceStrings2.GetString(-49804529))
			{
				detail += ResourceStrings2.GetString(-49759942);
			}
			string header = ResourceStrings2.GetString(-49759616) + login + ResourceStrings2.GetString(-49782354);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49759593) + login + ResourceStrings2.GetString(-49802220));
			AppendDetails(login, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772086), detail + target);
			// The flush is needed because a second record follows for the target side. Its header
			// uses the server-role form that WriteServerRoleCreated also uses.
			FlushLine(writer);
			header = ResourceStrings2.GetString(-49759989) + target + ResourceStrings2.GetString(-49782354);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49781130) + target);
			AppendDetails(login, ResourceStrings2.GetString(-49781164), ResourceStrings2.GetString(-49772086), detail + login);
		}
		else if (eventType == ResourceStrings2.GetString(-49759316))
		{
			// This branch reads login and user straight from columns, without RemoveString. Both
			// subType matches build the same detail. Any other subType leaves detail empty, and
			// AppendDetails then omits the field.
			string login = _reader[ResourceStrings2.GetString(-49759932)].ToString();
			if (string.IsNullOrEmpty(login))
			{
				return;
			}
			string user = _reader[ResourceStrings2.GetString(-49759980)].ToString();
			string detail = string.Empty;
			if (subType == ResourceStrings2.GetString(-49784643))
			{
				detail = ResourceStrings2.GetString(-49774270) + user;
			}
			else if (subType == ResourceStrings2.GetString(-49804529))
			{
				detail = ResourceStrings2.GetString(-49774270) + user;
			}
			// The first record uses the header form that WriteSchemaCreated uses, with login in
			// the name slot. The second, after the flush, uses the header form from
			// ProcessCreateUser for user, and its detail names login.
			string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759773) + login + ResourceStrings2.GetString(-49782354);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778934) + login);
			AppendDetails(login, ResourceStrings2.GetString(-49778742), ResourceStrings2.GetString(-49772086), detail);
			FlushLine(writer);
			header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759796) + user + ResourceStrings2.GetString(-49782354);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759780) + user + ResourceStrings2.GetString(-49802220));
			AppendDetails(user, ResourceStrings2.GetString(-49782214), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49773930) + login);
		}
		else if (eventType == ResourceStrings2.GetString(-49777103))
		{
			// objectType must equal one fixed string before subType chooses WriteDatabaseCreated
			// or WriteDatabaseDropped. Other subTypes write nothing. Calling Equals on objectType
			// is safe because ToString never returned null for it.
			if (!objectType.Equals(ResourceStrings2.GetString(-49759836)))
			{
				return;
			}
			if (subType == ResourceStrings2.GetString(-49784643))
			{
				WriteDatabaseCreated(name, text, writer);
			}
			else if (subType == ResourceStrings2.GetString(-49777537))
			{
				WriteDatabaseDropped(name, text, writer);
			}
		}
		else if (eventType == ResourceStrings2.GetString(-49759322))
		{
			// The event needs both the expected objectType and a non-empty name before subType
			// picks the role writer. A third subType value writes nothing.
			if (!objectType.Equals(ResourceStrings2.GetString(-49759816)) || string.IsNullOrEmpty(name))
			{
				return;
			}
			if (subType == ResourceStrings2.GetString(-49784643))
			{
				WriteRoleCreated(database, name, writer);
			}
			else if (subType == ResourceStrings2.GetString(-49777537))
			{
				WriteRoleDropped(database, name, writer);
			}
		}
		else if (eventType == ResourceStrings2.GetString(-49759304))
		{
			if (!objectType.Equals(ResourceStrings2.GetString(-49759860)) || string.IsNullOrEmpty(name))
			{
				return;
			}
			// Schema events alone have three subType outcomes here: create, alter and drop. The
			// alter case passes text, because WriteSchemaAltered acts only when text holds one of
			// two keywords.
			if (subType == ResourceStrings2.GetString(-49784643))
			{
				WriteSchemaCreated(database, name, writer);
			}
			else if (subType == ResourceStrings2.GetString(-49804529))
			{
				WriteSchemaAltered(database, name, text, writer);
			}
			else if (subType == ResourceStrings2.GetString(-49777537))
			{
				WriteSchemaDropped(database, name, writer);
			}
		}
		else if (eventType == ResourceStrings2.GetString(-49759310))
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			// Keyword tests use the uppercased text, so they match regardless of case. indexName
			// is then cut from the original text by TextUtilities.ExtractValue between two markers
			// and trimmed, so it keeps its original casing.
			string upperText = text.ToUpper();
			// First special case: for the objectType whose records elsewhere use the
			// ProcessCreateView header form, text holding both keywords produces one index record
			// and returns early. The generic create, alter and drop handling is skipped.
			if (objectType == ResourceStrings2.GetString(-49759617) && upperText.Contains(ResourceStrings2.GetString(-49759872)) && upperText.Contains(ResourceStrings2.GetString(-49759849)))
			{
				string indexName = TextUtilities.ExtractValue(text, ResourceStrings2.GetString(-49760149), ResourceStrings2.GetString(-49781656)).Trim();
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_View.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49760130) + indexName + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49779666) + indexName);
				AppendDetails(indexName, ResourceStrings2.GetString(-49782063), ResourceStrings2.GetString(-49772444), text);
				return;
			}
			// Second special case: for the table objectType, either of two keyword pairs produces
			// four records on the table path. Two have different actions on the same index path,
			// one is under DB_TableConstraints and one is under DB_Column, and all carry text as
			// the detail.
			if (objectType == ResourceStrings2.GetString(-49759638) && ((upperText.Contains(ResourceStrings2.GetString(-49759872)) && upperText.Contains(ResourceStrings2.GetString(-49759849))) || (upperText.Contains(ResourceStrings2.GetString(-49760187)) && upperText.Contains(ResourceStrings2.GetString(-49760161)))))
			{
				string indexName = TextUtilities.ExtractValue(text, ResourceStrings2.GetString(-49760149), ResourceStrings2.GetString(-49781656)).Trim();
				string tablePath = serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name;
				string tableHeader = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49801193) + name;
				// The index header is tableHeader plus a fixed suffix. The constraints and column
				// headers below are rebuilt from tableHeader, so all four records share the same
				// database, schema and name.
				string header = tableHeader + ResourceStrings2.GetString(-49760210);
				AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760201));
				AppendDetails(indexName, ResourceStrings2.GetString(-49781953), ResourceStrings2.GetString(-49772444), text);
				FlushLine(writer);
				AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760201));
				AppendDetails(indexName, ResourceStrings2.GetString(-49781953), ResourceStrings2.GetString(-49772086), text);
				FlushLine(writer);
				header = tableHeader + ResourceStrings2.GetString(-49782354) + DetailsType.DB_TableConstraints.ToString();
				AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760250));
				AppendDetails(indexName, ResourceStrings2.GetString(-49779620), ResourceStrings2.GetString(-49772444), text);
				FlushLine(writer);
				header = tableHeader + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Column.ToString();
				AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760019));
				AppendDetails(indexName, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772086), text);
				return;
			}
			// Generic path: subType maps to one of three action strings. Any other subType leaves
			// action empty, and the event then writes nothing.
			string action = string.Empty;
			if (subType == ResourceStrings2.GetString(-49784643))
			{
				action = ResourceStrings2.GetString(-49772444);
			}
			else if (subType == ResourceStrings2.GetString(-49804529))
			{
				action = ResourceStrings2.GetString(-49772086);
			}
			else if (subType == ResourceStrings2.GetString(-49777537))
			{
				action = ResourceStrings2.GetString(-49772361);
			}
			if (string.IsNullOrEmpty(action))
			{
				return;
			}
			// objectType then picks the record form. An objectType outside the listed ones writes
			// nothing even when action is set.
			if (objectType == ResourceStrings2.GetString(-49759638))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779437), action);
			}
			else if (objectType == ResourceStrings2.GetString(-49759632))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_StoredProcedure.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779108) + schema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779370), action);
			}
			else if (objectType == ResourceStrings2.GetString(-49760004))
			{
				// Triggers go under DB_TableTriggers beneath the schema, not the table name. Their
				// name field is empty and text is the detail, matching ProcessAlterTrigger's
				// trigger-statement form.
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49760016) + DetailsType.DB_TableTriggers.ToString() + ResourceStrings2.GetString(-49782314) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49760053) + name);
				AppendDetails(string.Empty, ResourceStrings2.GetString(-49782180), action, text);
			}
			else if (objectType == ResourceStrings2.GetString(-49759675) || objectType == ResourceStrings2.GetString(-49759655) || objectType == ResourceStrings2.GetString(-49759699) || objectType == ResourceStrings2.GetString(-49759711) || objectType == ResourceStrings2.GetString(-49759691) || objectType == ResourceStrings2.GetString(-49759735) || objectType == ResourceStrings2.GetString(-49759715) || objectType == ResourceStrings2.GetString(-49759727))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759575) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759564) + name);
				AppendDetails(name, ResourceStrings2.GetString(-49778814), action);
			}
			else if (objectType == ResourceStrings2.GetString(-49759617))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759500) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), action);
			}
		}
		else if (eventType == ResourceStrings2.GetString(-49759356))
		{
			// Like several other branches, this one needs non-empty text and otherwise returns
			// without a record.
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			// value is read from one more column. It is both the variable part of the header and
			// the whole path, with no serverName prefix.
			string value = _reader[ResourceStrings2.GetString(-49760043)].ToString();
			AppendHeader(ResourceStrings2.GetString(-49772370) + value + ResourceStrings2.GetString(-49782354), value);
			AppendDetails(value, ResourceStrings2.GetString(-49780853), ResourceStrings2.GetString(-49772086), text);
		}
		else if (eventType == ResourceStrings2.GetString(-49759330))
		{
			if (string.IsNullOrEmpty(text))
			{
				return;
			}
			// The event is kept only when the lowercased text contains a fixed marker. Otherwise
			// nothing is written, even when text is non-empty.
			if (!text.ToLower().Contains(ResourceStrings2.GetString(-49760092)))
			{
				return;
			}
			// This uses the role header and path that WriteRoleCreated also uses, with the alter
			// action and text as the detail.
			string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49772114) + name + ResourceStrings2.GetString(-49782354);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778798) + name);
			AppendDetails(name, ResourceStrings2.GetString(-49779127), ResourceStrings2.GetString(-49772086), text);
		}
		else if (eventType == ResourceStrings2.GetString(-49759344))
		{
			// The guard has the same shape as the database-role branch: a fixed objectType and a
			// non-empty name. subType then chooses create, alter or drop of the server-level role
			// records.
			if (!objectType.Equals(ResourceStrings2.GetString(-49760075)) || string.IsNullOrEmpty(name))
			{
				return;
			}
			if (subType == ResourceStrings2.GetString(-49784643))
			{
				WriteServerRoleCreated(name, writer);
			}
			else if (subType == ResourceStrings2.GetString(-49804529))
			{
				WriteServerRoleAltered(name, text, writer);
			}
			else if (subType == ResourceStrings2.GetString(-49777537))
			{
				WriteServerRoleDropped(name, writer);
			}
		}
	}

	/// <summary>
	/// Classifies the cleaned statement text by fixed prefixes, tested in order, and hands it to
	/// the matching Process method. The first match wins, so reordering the tests can change which
	/// method handles a statement. The result is false for empty text, for a handler that found an
	/// empty name, and for an unmatched statement. Otherwise it is true, meaning at least one
	/// record was appended.
	/// </summary>
	private bool ProcessStatement(ref StreamWriter writer)
	{
		// The same column and cleaning as ProcessTraceEvent's text, so both paths see identical
		// statement text.
		string statement = TextUtilities.CleanText(_reader[ResourceStrings2.GetString(-49770998)].ToString());
		if (string.IsNullOrEmpty(statement))
		{
			return false;
		}
		// This database value comes from a different column than the one ProcessAlterDatabase and
		// ProcessDatabaseCommand read for their own database.
		string database = _reader[ResourceStrings2.GetString(-49770951)].ToString();
		string upperText = statement.ToUpper();
		if (upperText.StartsWith(ResourceStrings2.GetString(-49760119)))
		{
			return ProcessAlterDatabase(statement, writer);
		}
		// The only test here that lowercases instead of uppercasing. The fixed prefix it compares
		// against must be written in lowercase for this test to match.
		if (statement.ToLower().StartsWith(ResourceStrings2.GetString(-49760108)))
		{
			return ProcessDatabaseCommand();
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758350)))
		{
			return ProcessCreateLogin(writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758369)))
		{
			return ProcessDropLogin(writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758418)))
		{
			return ProcessAlterLogin(statement, writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758408)))
		{
			return ProcessCreateServerObject(writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758464)))
		{
			return ProcessAlterServerObject(statement);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758231)))
		{
			return ProcessDropServerObject(writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758217)))
		{
			return ProcessCreateUser(database, writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758271)))
		{
			return ProcessAlterUser(statement, database, writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758256)))
		{
			return ProcessDropUser(database, writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758304)))
		{
			return ProcessAddRoleMember(database, writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758308)))
		{
			return ProcessSchemaOwner(database);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758594)))
		{
			return ProcessCreateDatabaseEntity(database, writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758628)))
		{
			return ProcessAlterDatabaseEntity(statement, database, writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758685)))
		{
			return ProcessDropDatabaseEntity(database, writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758713)))
		{
			return ProcessSchemaTransfer(statement, database, writer);
		}
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758704)))
		{
			return ProcessCreateTable(statement, database, writer);
		}
		// Statements with this prefix are checked only against the inner keywords below, in order.
		// If none is present, the method returns false without trying any test in the else part.
		// Contains counts a keyword anywhere in the text, so when several appear, the earlier test
		// wins.
		if (upperText.StartsWith(ResourceStrings2.GetString(-49758467)))
		{
			if (upperText.Contains(ResourceStrings2.GetString(-49758513)))
			{
				return ProcessDropColumns(statement, database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758503)))
			{
				return ProcessAddConstraint(statement, database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758556)))
			{
				return ProcessDropConstraint(statement, database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758542)))
			{
				return ProcessAddKey(statement, database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758568)))
			{
				// false makes ProcessAlterTrigger use the table-part header form, with name as the
				// table, instead of the trigger-name form.
				return ProcessAlterTrigger(statement, database, writer, false);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758872)))
			{
				return ProcessAddColumns(statement, database, ref writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758851)))
			{
				return ProcessAlterColumn(statement, database, writer);
			}
		}
		else
		{
			// The first four tests in this part use StartsWith and the rest use Contains. A
			// statement whose text merely includes one of the later keywords is therefore claimed
			// by the first test that matches.
			if (upperText.StartsWith(ResourceStrings2.GetString(-49758898)))
			{
				return ProcessDropTable(database, writer);
			}
			if (upperText.StartsWith(ResourceStrings2.GetString(-49758887)))
			{
				return ProcessCreateView(database, writer);
			}
			if (upperText.StartsWith(ResourceStrings2.GetString(-49758933)))
			{
				return ProcessDropView(database, writer);
			}
			if (upperText.StartsWith(ResourceStrings2.GetString(-49758917)))
			{
				return ProcessAlterView(statement, database, writer);
			}
			// Each of these three tests accepts either of two keywords, so a statement holding
			// either form reaches the same handler.
			if (upperText.Contains(ResourceStrings2.GetString(-49758966)) || upperText.Contains(ResourceStrings2.GetString(-49758957)))
			{
				return ProcessCreateProcedure(database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758723)) || upperText.Contains(ResourceStrings2.GetString(-49758773)))
			{
				return ProcessAlterProcedure(statement, database);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758758)) || upperText.Contains(ResourceStrings2.GetString(-49758815)))
			{
				return ProcessDropProcedure(database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758799)))
			{
				return ProcessCreateIndex(statement, database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758845)))
			{
				return ProcessDropIndex(statement, database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49758830)))
			{
				return ProcessCreateTrigger(database, writer);
			}
			// true selects the trigger-name header form in ProcessAlterTrigger, the opposite of
			// the call made for the table-statement prefix above.
			if (upperText.Contains(ResourceStrings2.GetString(-49759111)))
			{
				return ProcessAlterTrigger(statement, database, writer, true);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49759163)))
			{
				return ProcessDropTrigger(database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49759146)))
			{
				return ProcessCreateFunction(statement, database, writer);
			}
			if (upperText.Contains(ResourceStrings2.GetString(-49759172)))
			{
				return ProcessDropFunction(statement, database, writer);
			}
		}
		// Unmatched statements write nothing here. ProcessTraceEvent can still produce records for
		// the same row.
		return false;
	}

	/// <summary>
	/// Handles only two statement prefixes, tested on the uppercased cleaned text: one leads to
	/// ProcessDefaultRemoval and the other to ProcessDefaultAddition. Empty text or any other
	/// prefix leaves the buffer empty, so the caller writes no line for the row.
	/// </summary>
	private void ProcessDefaultStatement(StreamWriter writer)
	{
		string statement = TextUtilities.CleanText(_reader[ResourceStrings2.GetString(-49770998)].ToString());
		if (string.IsNullOrEmpty(statement))
		{
			return;
		}
		string database = _reader[ResourceStrings2.GetString(-49770951)].ToString();
		// The removal prefix is tested first and returns. A statement cannot reach both handlers.
		if (statement.ToUpper().StartsWith(ResourceStrings2.GetString(-49773813)))
		{
			ProcessDefaultRemoval(statement, database);
			return;
		}
		if (statement.ToUpper().StartsWith(ResourceStrings2.GetString(-49773802)))
		{
			ProcessDefaultAddition(statement, database);
		}
	}

	/// <summary>
	/// Writes one create record for a database. When name is empty, the name is recovered from text
	/// with ExtractQuotedName. If that also gives nothing, no record is written.
	/// </summary>
	private void WriteDatabaseCreated(string name, string text, StreamWriter writer)
	{
		if (string.IsNullOrEmpty(name))
		{
			name = ExtractQuotedName(text);
		}
		if (string.IsNullOrEmpty(name))
		{
			return;
		}
		string header = ResourceStrings2.GetString(-49803045) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772444));
	}

	/// <summary>
	/// Writes three records with the same database header: a drop, an alter with a fixed detail,
	/// and an alter whose path carries an extra suffix and whose detail is the event text. Unlike
	/// WriteDatabaseCreated it does not check name, so an empty name still produces records.
	/// </summary>
	private void WriteDatabaseDropped(string name, string text, StreamWriter writer)
	{
		string header = ResourceStrings2.GetString(-49803045) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + name + ResourceStrings2.GetString(-49770617));
		AppendDetails(name, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772086), text);
	}

	/// <summary>
	/// Writes an alter record for the database named in its own column, with a detail cut from the
	/// statement. Of several keywords, the first one found decides where the detail starts. When
	/// none matches, a fixed prefix is joined to the text five characters after another marker. If
	/// the statement also holds a further keyword, three more records follow: a create for newName,
	/// a drop for the old name, and an alter with a fixed detail.
	/// </summary>
	private bool ProcessAlterDatabase(string statement, StreamWriter writer)
	{
		string database = _reader[ResourceStrings2.GetString(-49759224)].ToString();
		string detail = string.Empty;
		try
		{
			if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49759205)))
			{
				// The index is found in the uppercased copy but applied to the original statement.
				// The keyword is thus matched regardless of case, while the detail keeps the
				// statement's own casing.
				detail = statement.Substring(statement.ToUpper().IndexOf(ResourceStrings2.GetString(-49759205)));
			}
			else if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49759001)))
			{
				detail = statement.Substring(statement.ToUpper().IndexOf(ResourceStrings2.GetString(-49759001)));
			}
			else if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49759028)))
			{
				detail = statement.Substring(statement.ToUpper().IndexOf(ResourceStrings2.GetString(-49759028)));
			}
			else if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49774205)))
			{
				detail = statement.Substring(statement.ToUpper().IndexOf(ResourceStrings2.GetString(-49774205)));
			}
			else if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49774192)))
			{
				detail = statement.Substring(statement.ToUpper().IndexOf(ResourceStrings2.GetString(-49774192)));
			}
			else if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49774475)))
			{
				detail = statement.Substring(statement.ToUpper().IndexOf(ResourceStrings2.GetString(-49774475)));
			}
			else
			{
				// +5 skips five characters from the start of the marker. If the marker is absent,
				// IndexOf gives -1 and the substring starts at index 4. A statement shorter than
				// four characters then throws, the empty catch swallows it, and detail stays
				// empty.
				detail = ResourceStrings2.GetString(-49774521) + statement.Substring(statement.ToUpper().IndexOf(ResourceStrings2.GetString(-49759019)) + 5);
			}
		}
		catch
		{
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database);
		AppendDetails(database, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772086), detail);
		// The order of the output: the alter record above, then a create of newName, a drop of the
		// old database and a final alter. Each is flushed before the next, and the last stays
		// buffered for the caller.
		if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49759063)))
		{
			FlushLine(writer);
			// newName is the value TextUtilities.ExtractValue finds after a fixed marker.
			// ProcessAlterDatabaseEntity uses the same marker; the login, user and role renames
			// use a different one.
			string newName = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49759045));
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + newName);
			AppendDetails(newName, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772444));
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database);
			AppendDetails(database, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772361));
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database);
			AppendDetails(database, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		}
		return true;
	}

	/// <summary>
	/// Writes a single alter record for the database column that ProcessAlterDatabase also reads.
	/// The detail is a fixed prefix plus the value of one more column. The result is true even when
	/// the database value is empty.
	/// </summary>
	private bool ProcessDatabaseCommand()
	{
		string database = _reader[ResourceStrings2.GetString(-49759224)].ToString();
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database);
		AppendDetails(database, ResourceStrings2.GetString(-49782362), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49773683) + _reader[ResourceStrings2.GetString(-49759874)].ToString());
		return true;
	}

	/// <summary>
	/// Writes two records on the same login path: a create, then an alter with a fixed detail. An
	/// empty name column returns false with nothing appended.
	/// </summary>
	private bool ProcessCreateLogin(StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49759616) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49759593) + name + ResourceStrings2.GetString(-49802220));
		AppendDetails(name, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772444));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49759593) + name + ResourceStrings2.GetString(-49802220));
		AppendDetails(name, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49773909));
		return true;
	}

	/// <summary>
	/// Mirrors ProcessCreateLogin with a drop followed by an alter that carries a fixed detail. The
	/// same fixed detail follows every drop in this class.
	/// </summary>
	private bool ProcessDropLogin(StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49759616) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49759593) + name + ResourceStrings2.GetString(-49802220));
		AppendDetails(name, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49759593) + name + ResourceStrings2.GetString(-49802220));
		AppendDetails(name, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		return true;
	}

	/// <summary>
	/// Builds the detail from eventType and subType, read again from the row. Under one eventType,
	/// each of four subTypes adds its own keyword plus the value ExtractValue finds after that same
	/// keyword. Under another, two subTypes add fixed strings. Every other combination keeps detail
	/// empty, and AppendDetails then omits it.
	/// </summary>
	private bool ProcessAlterLogin(string statement, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string detail = string.Empty;
		string eventType = _reader[ResourceStrings2.GetString(-49759425)].ToString();
		string subType = _reader[ResourceStrings2.GetString(-49759474)].ToString();
		if (eventType == ResourceStrings2.GetString(-49759095))
		{
			if (subType == ResourceStrings2.GetString(-49784643))
			{
				detail = detail + ResourceStrings2.GetString(-49774073) + TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49774073));
			}
			else if (subType == ResourceStrings2.GetString(-49804529))
			{
				detail = detail + ResourceStrings2.GetString(-49773841) + TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49773841));
			}
			else if (subType == ResourceStrings2.GetString(-49777545))
			{
				detail = detail + ResourceStrings2.GetString(-49773857) + TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49773857));
			}
			else if (subType == ResourceStrings2.GetString(-49777585))
			{
				detail = detail + ResourceStrings2.GetString(-49773833) + TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49773833));
			}
		}
		else if (eventType == ResourceStrings2.GetString(-49759344))
		{
			if (subType == ResourceStrings2.GetString(-49777545))
			{
				detail += ResourceStrings2.GetString(-49774046);
			}
			else if (subType == ResourceStrings2.GetString(-49777585))
			{
				detail += ResourceStrings2.GetString(-49774032);
			}
		}
		string header = ResourceStrings2.GetString(-49759616) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49759593) + name + ResourceStrings2.GetString(-49802220));
		AppendDetails(name, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772086), detail);
		// Either of two keywords triggers the three extra records for newName and the old name.
		// ProcessAlterUser, ProcessAlterDatabaseEntity, WriteSchemaAltered and
		// WriteServerRoleAltered test the same pair.
		if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49759101)) || statement.ToUpper().Contains(ResourceStrings2.GetString(-49759082)))
		{
			FlushLine(writer);
			string newName = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49761436));
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49759593) + newName + ResourceStrings2.GetString(-49802220));
			AppendDetails(newName, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772444));
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49759593) + name + ResourceStrings2.GetString(-49802220));
			AppendDetails(name, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772361));
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49759593) + name + ResourceStrings2.GetString(-49802220));
			AppendDetails(name, ResourceStrings2.GetString(-49780789), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		}
		return true;
	}

	/// <summary>
	/// Writes one create record for a server-level role. The login branch in ProcessTraceEvent uses
	/// the same header form for its target record.
	/// </summary>
	private void WriteServerRoleCreated(string name, StreamWriter writer)
	{
		string header = ResourceStrings2.GetString(-49761416) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49781130) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49781164), ResourceStrings2.GetString(-49772444));
	}

	/// <summary>
	/// Writes a single drop record. Unlike the drop handlers for logins and users, no alter record
	/// follows.
	/// </summary>
	private void WriteServerRoleDropped(string name, StreamWriter writer)
	{
		string header = ResourceStrings2.GetString(-49761416) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49781130) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49781164), ResourceStrings2.GetString(-49772361));
	}

	/// <summary>
	/// Writes records only when text holds one of the two keywords that ProcessAlterLogin also
	/// checks: a create for newName, a drop for name, then an alter with a fixed detail. Other
	/// alter events on the role produce no line.
	/// </summary>
	private void WriteServerRoleAltered(string name, string text, StreamWriter writer)
	{
		string header = ResourceStrings2.GetString(-49761416) + name + ResourceStrings2.GetString(-49782354);
		if (text.ToUpper().Contains(ResourceStrings2.GetString(-49759101)) || text.ToUpper().Contains(ResourceStrings2.GetString(-49759082)))
		{
			string newName = TextUtilities.ExtractValue(text, ResourceStrings2.GetString(-49761436));
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49781130) + newName);
			AppendDetails(newName, ResourceStrings2.GetString(-49781164), ResourceStrings2.GetString(-49772444));
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49781130) + name);
			AppendDetails(name, ResourceStrings2.GetString(-49781164), ResourceStrings2.GetString(-49772361));
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49781130) + name);
			AppendDetails(name, ResourceStrings2.GetString(-49781164), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		}
	}

	/// <summary>
	/// Writes one create record for a server-level object read from the name column. An empty name
	/// returns false.
	/// </summary>
	private bool ProcessCreateServerObject(StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49761468) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49779771) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49780120), ResourceStrings2.GetString(-49772444));
		return true;
	}

	/// <summary>
	/// Writes one alter record. Its detail joins a fixed prefix with the value ExtractValue finds
	/// after another marker. The method takes no writer, because a single record needs no flush.
	/// </summary>
	private bool ProcessAlterServerObject(string statement)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string detail = ResourceStrings2.GetString(-49773896) + TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49761450));
		string header = ResourceStrings2.GetString(-49761468) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49779771) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49780120), ResourceStrings2.GetString(-49772086), detail);
		return true;
	}

	/// <summary>
	/// Writes a drop followed by an alter with the fixed detail, in the same two-record pattern as
	/// ProcessDropLogin.
	/// </summary>
	private bool ProcessDropServerObject(StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49761468) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49779771) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49780120), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49779771) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49780120), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		return true;
	}

	/// <summary>
	/// Writes one create record for a user. The path ends with the same closing string that the
	/// login paths use.
	/// </summary>
	private bool ProcessCreateUser(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759796) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759780) + name + ResourceStrings2.GetString(-49802220));
		AppendDetails(name, ResourceStrings2.GetString(-49782214), ResourceStrings2.GetString(-49772444));
		return true;
	}

	/// <summary>
	/// Writes an alter record whose detail is a keyword plus the value after it. When the statement
	/// holds one of two keywords, it then writes a create for newName, a drop for name and an alter
	/// with a fixed detail. All four records share one header, and only the path and name field
	/// change.
	/// </summary>
	private bool ProcessAlterUser(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string detail = ResourceStrings2.GetString(-49773944) + TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49773944));
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759796) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759780) + name + ResourceStrings2.GetString(-49802220));
		AppendDetails(name, ResourceStrings2.GetString(-49782214), ResourceStrings2.GetString(-49772086), detail);
		if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49759101)) || statement.ToUpper().Contains(ResourceStrings2.GetString(-49759082)))
		{
			FlushLine(writer);
			string newName = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49761436));
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759780) + newName + ResourceStrings2.GetString(-49802220));
			AppendDetails(newName, ResourceStrings2.GetString(-49782214), ResourceStrings2.GetString(-49772444));
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759780) + name + ResourceStrings2.GetString(-49802220));
			AppendDetails(name, ResourceStrings2.GetString(-49782214), ResourceStrings2.GetString(-49772361));
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759780) + name + ResourceStrings2.GetString(-49802220));
			AppendDetails(name, ResourceStrings2.GetString(-49782214), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		}
		return true;
	}

	/// <summary>
	/// Writes a drop record, then an alter with the fixed detail, both on the same user path.
	/// </summary>
	private bool ProcessDropUser(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759796) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759780) + name + ResourceStrings2.GetString(-49802220));
		AppendDetails(name, ResourceStrings2.GetString(-49782214), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759780) + name + ResourceStrings2.GetString(-49802220));
		AppendDetails(name, ResourceStrings2.GetString(-49782214), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		return true;
	}

	/// <summary>
	/// Writes two records. The role named by name gets an alter whose detail names member. Then
	/// member gets an alter under a database-wide header whose detail names the role. member comes
	/// from a separate column and may be empty; only name is checked.
	/// </summary>
	private bool ProcessAddRoleMember(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string member = _reader[ResourceStrings2.GetString(-49759980)].ToString();
		string detail = ResourceStrings2.GetString(-49773683) + member;
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49772114) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778798) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49779127), ResourceStrings2.GetString(-49772086), detail);
		FlushLine(writer);
		header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49761501);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49761485));
		AppendDetails(member, ResourceStrings2.GetString(-49772043), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49772545) + name);
		return true;
	}

	/// <summary>
	/// Writes a single alter record. Its detail is a fixed prefix plus one more column value, in
	/// the header form that WriteSchemaCreated uses.
	/// </summary>
	private bool ProcessSchemaOwner(string database)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string detail = ResourceStrings2.GetString(-49773683) + _reader[ResourceStrings2.GetString(-49759980)].ToString();
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759773) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778934) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49778742), ResourceStrings2.GetString(-49772086), detail);
		return true;
	}

	/// <summary>
	/// Writes one create record in the schema header form. ProcessTraceEvent calls it with a
	/// non-empty name only.
	/// </summary>
	private void WriteSchemaCreated(string database, string name, StreamWriter writer)
	{
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759773) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778934) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49778742), ResourceStrings2.GetString(-49772444));
	}

	/// <summary>
	/// Acts only when text holds one of the two keywords. It writes five records in order: an alter
	/// of name with a fixed detail, an alter of a database-wide entry naming name, a drop of name,
	/// a second database-wide alter naming newName, and a create of newName. The header string is
	/// reused while the paths differ.
	/// </summary>
	private void WriteSchemaAltered(string database, string name, string text, StreamWriter writer)
	{
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759773) + name + ResourceStrings2.GetString(-49782354);
		if (text.ToUpper().Contains(ResourceStrings2.GetString(-49759101)) || text.ToUpper().Contains(ResourceStrings2.GetString(-49759082)))
		{
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778934) + name);
			AppendDetails(name, ResourceStrings2.GetString(-49778742), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
			FlushLine(writer);
			AppendHeader(ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49761533), serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49761297));
			AppendDetails(name, ResourceStrings2.GetString(-49779127), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49773683) + name);
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778934) + name);
			AppendDetails(name, ResourceStrings2.GetString(-49778742), ResourceStrings2.GetString(-49772361));
			FlushLine(writer);
			// newName is extracted only after three records are already buffered or written. If
			// extraction throws, ProcessAllChanges still flushes what was already appended.
			string newName = TextUtilities.ExtractValue(text, ResourceStrings2.GetString(-49761436));
			AppendHeader(ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49761533), serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49761297));
			AppendDetails(name, ResourceStrings2.GetString(-49779127), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49773683) + newName);
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778934) + newName);
			AppendDetails(newName, ResourceStrings2.GetString(-49778742), ResourceStrings2.GetString(-49772444));
		}
	}

	/// <summary>
	/// Writes a drop followed by an alter with the fixed detail, the same drop pattern used for
	/// logins, users and tables.
	/// </summary>
	private void WriteSchemaDropped(string database, string name, StreamWriter writer)
	{
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759773) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778934) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49778742), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778934) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49778742), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
	}

	/// <summary>
	/// Writes one create record for a named object in the database, with the header, path and type
	/// strings shared by the alter and drop handlers below.
	/// </summary>
	private bool ProcessCreateDatabaseEntity(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49761295) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49780155) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49780205), ResourceStrings2.GetString(-49772444));
		return true;
	}

	/// <summary>
	/// Writes an alter record whose detail is a fixed prefix plus the value after a marker. When
	/// either of the two keywords is present, it adds an alter with the fixed detail, a drop of
	/// name, and a create for newName. Here the create comes last, unlike ProcessAlterUser, where
	/// it comes first.
	/// </summary>
	private bool ProcessAlterDatabaseEntity(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string detail = ResourceStrings2.GetString(-49773944) + TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49761315));
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49761295) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49780155) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49780205), ResourceStrings2.GetString(-49772086), detail);
		if (statement.ToUpper().Contains(ResourceStrings2.GetString(-49759101)) || statement.ToUpper().Contains(ResourceStrings2.GetString(-49759082)))
		{
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49780155) + name);
			AppendDetails(name, ResourceStrings2.GetString(-49780205), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
			FlushLine(writer);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49780155) + name);
			AppendDetails(name, ResourceStrings2.GetString(-49780205), ResourceStrings2.GetString(-49772361));
			FlushLine(writer);
			string newName = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49759045));
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49780155) + newName);
			AppendDetails(newName, ResourceStrings2.GetString(-49780205), ResourceStrings2.GetString(-49772444));
		}
		return true;
	}

	/// <summary>
	/// Writes a drop followed by an alter with the fixed detail for the named object in the
	/// database.
	/// </summary>
	private bool ProcessDropDatabaseEntity(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49761295) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49780155) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49780205), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49780155) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49780205), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		return true;
	}

	/// <summary>
	/// Writes one create record for a database role. ProcessAddRoleMember and a ProcessTraceEvent
	/// branch use the same header form.
	/// </summary>
	private void WriteRoleCreated(string database, string name, StreamWriter writer)
	{
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49772114) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778798) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49779127), ResourceStrings2.GetString(-49772444));
	}

	/// <summary>
	/// Writes a drop and then an alter with the fixed detail, both on the same role path.
	/// </summary>
	private void WriteRoleDropped(string database, string name, StreamWriter writer)
	{
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49772114) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778798) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49779127), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49778798) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49779127), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
	}

	/// <summary>
	/// Acts only when the row's eventType equals the string tested by the object branch of
	/// ProcessTraceEvent; otherwise it returns false and writes nothing. newSchema is cut from the
	/// statement between two markers and oldSchema comes from the schema column. Tables and the
	/// view-form objectType each get a create under newSchema and then a drop under oldSchema.
	/// Other object types return true with no record.
	/// </summary>
	private bool ProcessSchemaTransfer(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		if (_reader[ResourceStrings2.GetString(-49759425)].ToString() == ResourceStrings2.GetString(-49759310))
		{
			string objectType = _reader[ResourceStrings2.GetString(-49759462)].ToString();
			string newSchema = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49761371), ResourceStrings2.GetString(-49781656)).Trim();
			string oldSchema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
			if (objectType == ResourceStrings2.GetString(-49759638))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759515) + newSchema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + newSchema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(newSchema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779437), ResourceStrings2.GetString(-49772444));
				FlushLine(writer);
				header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759515) + oldSchema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + oldSchema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(oldSchema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779437), ResourceStrings2.GetString(-49772361));
			}
			else if (objectType == ResourceStrings2.GetString(-49759617))
			{
				string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759500) + newSchema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + newSchema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(newSchema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), ResourceStrings2.GetString(-49772444));
				FlushLine(writer);
				header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759500) + oldSchema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
				AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + oldSchema + ResourceStrings2.GetString(-49801193) + name);
				AppendDetails(oldSchema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), ResourceStrings2.GetString(-49772361));
			}
			return true;
		}
		return false;
	}

	/// <summary>
	/// Writes a create record carrying the statement, then an alter whose path has an extra suffix.
	/// When name begins with a fixed prefix, compared case-insensitively, a third alter record
	/// names the table without its first four characters. For example, a ten-character name gives a
	/// six-character shortName.
	/// </summary>
	private bool ProcessCreateTable(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759515) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779437), ResourceStrings2.GetString(-49772444), statement);
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49770617));
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779437), ResourceStrings2.GetString(-49772086), statement);
		if (name.StartsWith(ResourceStrings2.GetString(-49761349), StringComparison.OrdinalIgnoreCase))
		{
			// Substring(4) always drops four characters, whatever the length of the matched prefix
			// string.
			string shortName = name.Substring(4);
			FlushLine(writer);
			header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759515) + schema + ResourceStrings2.GetString(-49801193) + shortName + ResourceStrings2.GetString(-49782354);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + shortName + ResourceStrings2.GetString(-49770617));
			AppendDetails(schema + ResourceStrings2.GetString(-49801193) + shortName, ResourceStrings2.GetString(-49779437), ResourceStrings2.GetString(-49772086), statement);
		}
		return true;
	}

	/// <summary>
	/// Writes a drop record and then an alter with the fixed detail for schema.name under the
	/// database.
	/// </summary>
	private bool ProcessDropTable(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759515) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779437), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779437), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		return true;
	}

	/// <summary>
	/// Writes three records: a create, an alter whose path carries an extra suffix, and an alter
	/// with an empty name on a further sub-path. Each is flushed before the next, except the last.
	/// </summary>
	private bool ProcessCreateView(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759500) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), ResourceStrings2.GetString(-49772444));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49770617));
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), ResourceStrings2.GetString(-49772086));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49760019));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49782068), ResourceStrings2.GetString(-49772086));
		return true;
	}

	/// <summary>
	/// Writes a drop followed by an alter with the fixed detail, on the view path that
	/// ProcessCreateView uses.
	/// </summary>
	private bool ProcessDropView(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759500) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		return true;
	}

	/// <summary>
	/// Writes two alter records carrying the full statement. The second path has the same extra
	/// suffix as ProcessCreateView's second record.
	/// </summary>
	private bool ProcessAlterView(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759500) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), ResourceStrings2.GetString(-49772086), statement);
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49770617));
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49782037), ResourceStrings2.GetString(-49772086), statement);
		return true;
	}

	/// <summary>
	/// Unlike most handlers, it needs both name and schema, so a procedure row without a schema
	/// writes nothing and returns false.
	/// </summary>
	private bool ProcessCreateProcedure(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(schema))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759548) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779108) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779370), ResourceStrings2.GetString(-49772444));
		return true;
	}

	/// <summary>
	/// Writes one alter record with the statement as detail. It takes no writer because nothing is
	/// flushed.
	/// </summary>
	private bool ProcessAlterProcedure(string statement, string database)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(schema))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759548) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779108) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779370), ResourceStrings2.GetString(-49772086), statement);
		return true;
	}

	/// <summary>
	/// Writes a drop and then an alter with the fixed detail. Like the other procedure handlers, it
	/// needs both name and schema.
	/// </summary>
	private bool ProcessDropProcedure(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(schema))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49759548) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779108) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779370), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779108) + schema + ResourceStrings2.GetString(-49801193) + name);
		AppendDetails(schema + ResourceStrings2.GetString(-49801193) + name, ResourceStrings2.GetString(-49779370), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		return true;
	}

	/// <summary>
	/// Builds the header for one column: the database segment, DB_Table with schema and name, then
	/// DB_Column and the column name. The enum names come from DetailsType.ToString.
	/// </summary>
	private string BuildColumnHeader(string database, string schema, string name, string column)
	{
		return ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Column.ToString() + ResourceStrings2.GetString(-49782314) + column + ResourceStrings2.GetString(-49782354);
	}

	/// <summary>
	/// Splits the text after a keyword into columns and writes one create record per column. If the
	/// separator is absent, ExtractValue takes the single column between the keyword and a marker.
	/// </summary>
	private bool ProcessAddColumns(string statement, string database, ref StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string[] columns = null;
		// IndexOf here is case-sensitive on the original statement, and +4 skips four characters
		// from where the keyword starts. When the keyword is not found as written, -1 + 4 starts
		// the list at index 3.
		string columnList = statement.Substring(statement.IndexOf(ResourceStrings2.GetString(-49758872)) + 4);
		if (columnList.Contains(ResourceStrings2.GetString(-49771495)))
		{
			// Split with ToCharArray breaks on every character of the separator string, not on the
			// string as a whole.
			columns = columnList.Split(ResourceStrings2.GetString(-49771495).ToCharArray());
		}
		if (columns == null)
		{
			string column = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49758872), ResourceStrings2.GetString(-49781656)).Trim();
			AppendHeader(BuildColumnHeader(database, schema, name, column), serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49780008) + column);
			AppendDetails(column, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772444));
		}
		else
		{
			for (int i = 0; i < columns.Length; i++)
			{
				try
				{
					columns[i] = columns[i].Trim();
					// Each piece keeps only the text before the first occurrence of a marker, then
					// has two other markers removed. A piece without that marker makes IndexOf
					// return -1, Substring throws, and the empty catch skips that column.
					string column = columns[i].Substring(0, columns[i].IndexOf(ResourceStrings2.GetString(-49781656))).Replace(ResourceStrings2.GetString(-49797470), string.Empty).Replace(ResourceStrings2.GetString(-49802220), string.Empty);
					AppendHeader(BuildColumnHeader(database, schema, name, column), serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49780008) + column);
					AppendDetails(column, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772444));
					// There is no flush after the last column; ProcessAllChanges flushes it. With
					// three pieces, the method flushes after the first and second, and the third
					// stays buffered.
					if (i != columns.Length - 1)
					{
						FlushLine(writer);
					}
				}
				catch (Exception)
				{
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Writes one alter record for the column found between a marker and the following marker, with
	/// the full statement as detail.
	/// </summary>
	private bool ProcessAlterColumn(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string column = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49761396), ResourceStrings2.GetString(-49781656)).Trim();
		AppendHeader(BuildColumnHeader(database, schema, name, column), serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49780008) + column);
		AppendDetails(column, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772086), statement);
		return true;
	}

	/// <summary>
	/// Mirrors ProcessAddColumns for drops. Pieces are only trimmed and stripped of two markers,
	/// with no Substring per piece, so a piece without a marker still becomes a column.
	/// </summary>
	private bool ProcessDropColumns(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string[] columns = null;
		// +12 skips twelve characters from where the keyword starts. IndexOf is case-sensitive, so
		// a miss gives -1 + 12 = 11 as the start.
		string columnList = statement.Substring(statement.IndexOf(ResourceStrings2.GetString(-49761405)) + 12);
		if (columnList.Contains(ResourceStrings2.GetString(-49771495)))
		{
			columns = columnList.Split(ResourceStrings2.GetString(-49771495).ToCharArray());
		}
		if (columns == null)
		{
			// Without a separator, the single column is whatever ExtractValue returns after a
			// marker, trimmed.
			string column = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49761388)).Trim();
			AppendHeader(BuildColumnHeader(database, schema, name, column), serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49780008) + column);
			AppendDetails(column, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772361));
		}
		else
		{
			for (int i = 0; i < columns.Length; i++)
			{
				try
				{
					columns[i] = columns[i].Trim();
					string column = columns[i].Replace(ResourceStrings2.GetString(-49797470), string.Empty).Replace(ResourceStrings2.GetString(-49802220), string.Empty);
					AppendHeader(BuildColumnHeader(database, schema, name, column), serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49780008) + column);
					AppendDetails(column, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772361));
					if (i != columns.Length - 1)
					{
						FlushLine(writer);
					}
				}
				catch (Exception)
				{
				}
			}
		}
		return true;
	}

	/// <summary>
	/// Like BuildColumnHeader, but it ends with the name of the given DetailsType part instead of a
	/// column segment, and adds no trailing separator.
	/// </summary>
	private string BuildTablePartHeader(string database, string schema, string name, DetailsType part)
	{
		return ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49782354) + part.ToString();
	}

	/// <summary>
	/// Writes six records, each with an empty name field: a create on the column part, a create and
	/// an alter under DB_TableConstraints, an alter on DB_Column, then a create and an alter under
	/// DB_TableKeys. The first three carry the statement and the last three an empty detail, which
	/// is then omitted.
	/// </summary>
	private bool ProcessAddConstraint(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string tablePath = serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name;
		string header = BuildTablePartHeader(database, schema, name, DetailsType.DB_Column);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49780008));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772444), statement);
		FlushLine(writer);
		header = BuildTablePartHeader(database, schema, name, DetailsType.DB_TableConstraints);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760250));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49779620), ResourceStrings2.GetString(-49772444), statement);
		FlushLine(writer);
		// The header is rebuilt with the same arguments as before, so this alter record matches
		// the constraint create record above except for its action.
		header = BuildTablePartHeader(database, schema, name, DetailsType.DB_TableConstraints);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760250));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49779620), ResourceStrings2.GetString(-49772086), statement);
		FlushLine(writer);
		header = BuildTablePartHeader(database, schema, name, DetailsType.DB_Column);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760019));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772086), string.Empty);
		FlushLine(writer);
		header = BuildTablePartHeader(database, schema, name, DetailsType.DB_TableKeys);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49761686));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49781884), ResourceStrings2.GetString(-49772444), string.Empty);
		FlushLine(writer);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49761686));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49781884), ResourceStrings2.GetString(-49772086), string.Empty);
		return true;
	}

	/// <summary>
	/// Writes five drop or alter records: column and constraints parts with the statement, then
	/// column, indexes and keys parts with an empty detail.
	/// </summary>
	private bool ProcessDropConstraint(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string tablePath = serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name;
		string header = BuildTablePartHeader(database, schema, name, DetailsType.DB_Column);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49780008));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772361), statement);
		FlushLine(writer);
		header = BuildTablePartHeader(database, schema, name, DetailsType.DB_TableConstraints);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760250));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49779620), ResourceStrings2.GetString(-49772361), statement);
		FlushLine(writer);
		header = BuildTablePartHeader(database, schema, name, DetailsType.DB_Column);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760019));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49780527), ResourceStrings2.GetString(-49772086), string.Empty);
		FlushLine(writer);
		header = BuildTablePartHeader(database, schema, name, DetailsType.DB_TableIndexes);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49760201));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49781953), ResourceStrings2.GetString(-49772361), string.Empty);
		FlushLine(writer);
		header = BuildTablePartHeader(database, schema, name, DetailsType.DB_TableKeys);
		AppendHeader(header, tablePath + ResourceStrings2.GetString(-49761686));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49781884), ResourceStrings2.GetString(-49772361), string.Empty);
		return true;
	}

	/// <summary>
	/// Writes three records, all with the alter action and the statement as detail: one on the
	/// index path, one on the table's index part, and one under a keys-part header.
	/// </summary>
	private bool ProcessCreateIndex(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		// indexName is cut between the same two markers that ProcessTraceEvent uses for index
		// events, so both paths give matching names.
		string indexName = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49760149), ResourceStrings2.GetString(-49781656)).Trim();
		string tableHeader = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49801193) + name;
		string header = tableHeader + ResourceStrings2.GetString(-49760130) + indexName + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49779666) + indexName);
		AppendDetails(indexName, ResourceStrings2.GetString(-49782063), ResourceStrings2.GetString(-49772086), statement);
		FlushLine(writer);
		header = tableHeader + ResourceStrings2.GetString(-49761672) + indexName + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49760201));
		AppendDetails(indexName, ResourceStrings2.GetString(-49781953), ResourceStrings2.GetString(-49772086), statement);
		FlushLine(writer);
		header = tableHeader + ResourceStrings2.GetString(-49761728);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49761686));
		AppendDetails(indexName, ResourceStrings2.GetString(-49781884), ResourceStrings2.GetString(-49772086), statement);
		return true;
	}

	/// <summary>
	/// Writes two drop records for the index. The first has no detail; the second carries the
	/// statement.
	/// </summary>
	private bool ProcessDropIndex(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string indexName = TextUtilities.ExtractValue(statement, ResourceStrings2.GetString(-49760149), ResourceStrings2.GetString(-49781656)).Trim();
		string tableHeader = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49801193) + name;
		string header = tableHeader + ResourceStrings2.GetString(-49760130) + indexName + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49782257) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49779666) + indexName);
		AppendDetails(indexName, ResourceStrings2.GetString(-49782063), ResourceStrings2.GetString(-49772361));
		FlushLine(writer);
		header = tableHeader + ResourceStrings2.GetString(-49761672) + indexName + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49779666) + indexName);
		AppendDetails(indexName, ResourceStrings2.GetString(-49781953), ResourceStrings2.GetString(-49772361), statement);
		return true;
	}

	/// <summary>
	/// Writes a create record and then an alter with the fixed detail. The header places name under
	/// the schema directly, in the form ProcessDropTrigger and ProcessAlterTrigger also use.
	/// </summary>
	private bool ProcessCreateTrigger(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49761748) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49760053) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49782180), ResourceStrings2.GetString(-49772444));
		FlushLine(writer);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49760053) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49782180), ResourceStrings2.GetString(-49772086), ResourceStrings2.GetString(-49781534));
		return true;
	}

	/// <summary>
	/// triggerStatement selects the header form. When true, name is the trigger under
	/// DB_TableTriggers beneath the schema. When false, name is treated as the table and the header
	/// ends with the DB_TableTriggers part. Either way, one alter record carrying the statement
	/// follows.
	/// </summary>
	private bool ProcessAlterTrigger(string statement, string database, StreamWriter writer, bool triggerStatement)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string header = string.Empty;
		if (triggerStatement)
		{
			header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49760016) + DetailsType.DB_TableTriggers.ToString() + ResourceStrings2.GetString(-49782314) + name + ResourceStrings2.GetString(-49782354);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49760053) + name);
		}
		else
		{
			header = BuildTablePartHeader(database, schema, name, DetailsType.DB_TableTriggers);
			AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49761738));
		}
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49782180), ResourceStrings2.GetString(-49772086), statement);
		return true;
	}

	/// <summary>
	/// Writes a single drop record. No alter record with the fixed detail follows.
	/// </summary>
	private bool ProcessDropTrigger(string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Table.ToString() + ResourceStrings2.GetString(-49782314) + schema + ResourceStrings2.GetString(-49760016) + DetailsType.DB_TableTriggers.ToString() + ResourceStrings2.GetString(-49782314) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49760053) + name);
		AppendDetails(name, ResourceStrings2.GetString(-49782180), ResourceStrings2.GetString(-49772361));
		return true;
	}

	/// <summary>
	/// Writes one create record under the DB_TableKeys part, with the statement as detail and an
	/// empty name field.
	/// </summary>
	private bool ProcessAddKey(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string schema = _reader[ResourceStrings2.GetString(-49759259)].ToString();
		string header = BuildTablePartHeader(database, schema, name, DetailsType.DB_TableKeys);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49779976) + schema + ResourceStrings2.GetString(-49801193) + name + ResourceStrings2.GetString(-49761686));
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49781884), ResourceStrings2.GetString(-49772444), statement);
		return true;
	}

	/// <summary>
	/// Writes a create record under DB_Functions, keyed by name only, with no schema, and carrying
	/// the statement. Its path matches the eight-type function form in ProcessTraceEvent.
	/// </summary>
	private bool ProcessCreateFunction(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Functions.ToString() + ResourceStrings2.GetString(-49761792) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759564) + name);
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49778814), ResourceStrings2.GetString(-49772444), statement);
		return true;
	}

	/// <summary>
	/// The same header and path as ProcessCreateFunction, with the drop action.
	/// </summary>
	private bool ProcessDropFunction(string statement, string database, StreamWriter writer)
	{
		string name = _reader[ResourceStrings2.GetString(-49770962)].ToString();
		if (string.IsNullOrEmpty(name))
		{
			return false;
		}
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49782354) + DetailsType.DB_Functions.ToString() + ResourceStrings2.GetString(-49761792) + name + ResourceStrings2.GetString(-49782354);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49759564) + name);
		AppendDetails(string.Empty, ResourceStrings2.GetString(-49778814), ResourceStrings2.GetString(-49772361), statement);
		return true;
	}

	/// <summary>
	/// Writes one drop record under a fixed database-level header. The name field is a fixed
	/// string, and the type field reuses the prefix that ProcessDefaultStatement matched.
	/// </summary>
	private bool ProcessDefaultRemoval(string statement, string database)
	{
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49761766);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49761561));
		AppendDetails(ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49773813), ResourceStrings2.GetString(-49772361), statement);
		return true;
	}

	/// <summary>
	/// Counterpart of ProcessDefaultRemoval with the create action. Its type field is the other
	/// matched prefix.
	/// </summary>
	private bool ProcessDefaultAddition(string statement, string database)
	{
		string header = ResourceStrings2.GetString(-49803045) + database + ResourceStrings2.GetString(-49761766);
		AppendHeader(header, serverName + ResourceStrings2.GetString(-49780101) + database + ResourceStrings2.GetString(-49761561));
		AppendDetails(ResourceStrings2.GetString(-49787764), ResourceStrings2.GetString(-49773802), ResourceStrings2.GetString(-49772444), statement);
		return true;
	}

	/// <summary>
	/// Writes one line per TreeNode: the header from GetId, the path from GetName, and the fields
	/// from AppendDetails(TreeNode). An empty list writes nothing.
	/// </summary>
	private void WriteNodes(List<TreeNode> nodes, StreamWriter writer)
	{
		_strBuilder = new StringBuilder();
		foreach (TreeNode node in nodes)
		{
			AppendHeader(node.GetId(), node.GetName());
			AppendDetails(node);
			FlushLine(writer);
		}
	}

	/// <summary>
	/// Returns the text between the first opening marker and the first closing marker, matched with
	/// OrdinalIgnoreCase. Any failure, including a null query, is caught and gives an empty string.
	/// </summary>
	private string ExtractQuotedName(string query)
	{
		string result = string.Empty;
		try
		{
			// start is one past the opening marker. For example, an opening marker at 4 and a
			// closing marker at 12 give Substring(5, 7). A missing closing marker gives end = -1,
			// which is below start, so the result is empty.
			int start = query.IndexOf(ResourceStrings2.GetString(-49797470), StringComparison.OrdinalIgnoreCase) + 1;
			int end = query.IndexOf(ResourceStrings2.GetString(-49802220), StringComparison.OrdinalIgnoreCase);
			result = ((start >= end) ? string.Empty : query.Substring(start, end - start));
		}
		catch (Exception)
		{
		}
		return result;
	}

	/// <summary>
	/// Writes the buffer as one line only when something was appended, so handlers that return
	/// early leave no blank lines. The buffer is replaced either way.
	/// </summary>
	private void FlushLine(StreamWriter writer)
	{
		string text = _strBuilder.ToString();
		if (!string.IsNullOrEmpty(text))
		{
			writer.WriteLine(text);
		}
		_strBuilder = new StringBuilder();
	}

	/// <summary>
	/// Appends fields in a fixed order: type, action, a column value, name, another column value,
	/// the time column converted by ConvertLocalToUtc, detail only when non-empty, a lowercased
	/// column value, and a last column that becomes empty when DBNull. Five of these come from
	/// _reader, so the reader must still be on the row that produced the header.
	/// </summary>
	private void AppendDetails(string name, string type, string action, string detail)
	{
		AppendField(ResourceStrings2.GetString(-49799416), type);
		AppendField(ResourceStrings2.GetString(-49773600), action);
		AppendField(ResourceStrings2.GetString(-49761545), _reader[ResourceStrings2.GetString(-49761594)].ToString());
		AppendField(ResourceStrings2.GetString(-49781534), name);
		AppendField(ResourceStrings2.GetString(-49802863), _reader[ResourceStrings2.GetString(-49761583)].ToString());
		AppendField(ResourceStrings2.GetString(-49773582), ConvertLocalToUtc(_reader[ResourceStrings2.GetString(-49773269)].ToString()));
		// An empty detail is left out entirely, field name included. Other empty values still
		// write their field name with an empty value.
		if (!string.IsNullOrEmpty(detail))
		{
			AppendField(ResourceStrings2.GetString(-49773625), detail);
		}
		AppendField(ResourceStrings2.GetString(-49802522), _reader[ResourceStrings2.GetString(-49761631)].ToString().ToLower());
		object value = _reader[ResourceStrings2.GetString(-49773611)];
		// DBNull becomes an empty value, so this field is written in both cases and always ends
		// the line.
		if (value != (object)DBNull.Value)
		{
			AppendField(ResourceStrings2.GetString(-49773611), value.ToString());
		}
		else
		{
			AppendField(ResourceStrings2.GetString(-49773611), string.Empty);
		}
	}

	/// <summary>
	/// Convenience overload for records without a detail. The empty string makes the four-argument
	/// version skip the detail field.
	/// </summary>
	private void AppendDetails(string name, string type, string action)
	{
		AppendDetails(name, type, action, string.Empty);
	}

	/// <summary>
	/// Maps the TreeNode onto the same slots: GetCategory fills name, GetIcon the type, GetTooltip
	/// the action and GetTarget the detail. The other fields still come from _reader, so WriteNodes
	/// must run before the next Read.
	/// </summary>
	private void AppendDetails(TreeNode node)
	{
		AppendDetails(node.GetCategory(), node.GetIcon(), node.GetTooltip(), node.GetTarget());
	}

	/// <summary>
	/// Starts a record with the escaped header, '#', the escaped path and '#'. Every line therefore
	/// begins with these two values before any named field.
	/// </summary>
	private void AppendHeader(string header, string path)
	{
		_strBuilder.Append(AD_Utils.EscapeString(header, true));
		_strBuilder.Append('#');
		_strBuilder.Append(AD_Utils.EscapeString(path, true));
		_strBuilder.Append('#');
	}

	/// <summary>
	/// Writes the field name, a fixed separator, the escaped value and '#'. A null value writes
	/// nothing, not even the name. Only the value is escaped, not the field name.
	/// </summary>
	private void AppendField(string name, string val)
	{
		if (val == null)
			return;
		_strBuilder.Append(name + ResourceStrings2.GetString(-49770120));
		_strBuilder.Append(AD_Utils.EscapeString(val, true));
		_strBuilder.Append('#');
	}

	/// <summary>
	/// Parses item with DateTime.Parse using the current culture, subtracts timeZoneOffsetHours,
	/// then applies ToUniversalTime, which treats a value parsed without an offset as machine-local
	/// time. The result is formatted with Repository_Utils.DateTimeToString. For example, 10:00
	/// with offset 3 becomes 07:00 before ToUniversalTime shifts it by the machine's own offset.
	/// </summary>
	private string ConvertLocalToUtc(string item)
	{
		try
		{
			DateTime time = DateTime.Parse(item);
			// Multiplying by -1 turns the offset into a subtraction, so a negative offset adds
			// hours.
			time = time.AddHours(timeZoneOffsetHours * -1);
			item = Repository_Utils.DateTimeToString(time.ToUniversalTime());
		}
		catch (Exception ex)
		{
			// Unparsable input is traced with its stack trace, and the original string is returned
			// unchanged, so the field still holds the raw value.
			System.Diagnostics.Trace.TraceInformation(ResourceStrings2.GetString(-49761610) + item + ResourceStrings2.GetString(-49781656) + ex.StackTrace);
		}
		return item;
	}
}

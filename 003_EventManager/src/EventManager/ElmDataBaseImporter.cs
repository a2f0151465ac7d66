/*
 * Parses raw event-record strings into NewEventLogRecord objects and copies their extended fields
 * into a DataRow, through two overrides that DataBaseImporter calls. The row-filling step casts
 * its record back to NewEventLogRecord, so it expects records produced by the parse step.
 */
namespace EventManager { using System; using System.Collections.Generic; using System.Linq; using System.Text; using System.Threading.Tasks; using System.Data; using ELMLib; using LogonSessionManagement.Events; using ELMLib.Impersonation; using PrivaLio; using RepositoryLib; using EventCollectorLib; using CollectEngineLib; using System.IO;  public class ElmDataBaseImporter : DataBaseImporter
 {
	    public ElmDataBaseImporter(string tempDir) : base(tempDir)
	    {
	    }

	    #region Overrides
	    protected override NewEventLogRecord ParseRecord(string record)
	    { 		
			NewEventLogRecord eventRecord = NewEventLogRecord.Parse( record );
	        return eventRecord;
	    }

	    protected override void FillAdvancedRows(DataRow eventRow, EventLogRecord record)
	    {
	        var newRecord = (NewEventLogRecord)record;
	        eventRow["OpCode"] = newRecord.OpCode;

	        // The Keywords suffix is chosen from HKeywords. The 0x0020000000000000 bit appends
	        // ";Audit Success"; otherwise the 0x0010000000000000 bit appends ";Audit Failure".
	        // With both bits set, only the success suffix is written.
	        if ((newRecord.HKeywords & 0x0020000000000000) == 0x0020000000000000)
	            eventRow["Keywords"] = newRecord.Keywords + ";Audit Success";
	        else if ((newRecord.HKeywords & 0x0010000000000000) == 0x0010000000000000)
	            eventRow["Keywords"] = newRecord.Keywords + ";Audit Failure";
	        else
	            eventRow["Keywords"] = newRecord.Keywords;

	        // A negative Level leaves the Level column as it was.
	        if (newRecord.Level >= 0)
	            eventRow["Level"] = newRecord.Level;

	        eventRow["AID"] = newRecord.ActivityID;
	        eventRow["RAID"] = newRecord.RelatedActivityID;
	        eventRow["Qualifiers"] = newRecord.Qualifiers;
            eventRow["Version"] = newRecord.VersionID;
            // The long computer name is used when present; a null or empty one falls back to
            // Computer.
            eventRow["Computer"] = string.IsNullOrEmpty(newRecord.LongCompName) ? newRecord.Computer : newRecord.LongCompName;
	    }

	    #endregion // Overrides
    }
 }

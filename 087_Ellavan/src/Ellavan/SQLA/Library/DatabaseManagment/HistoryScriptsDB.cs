/*
 * Produces two msdb queries over SQL Server backup and restore history. Each keeps only rows after
 * a date string from the caller, which is put into a quoted literal with its single quotes
 * doubled. CASE expressions turn the one-letter type codes into readable labels.
 */
using System;

namespace Ellavan.SQLA.Library.DatabaseManagment
{
    public static class HistoryScriptsDB
    {
        public static string GetBackupHistory(string dateParam)
        {
            return @"use [msdb]
                    SELECT bset.backup_finish_date,
                    bset.expiration_date,
                    CASE bset.[type] 
		                    WHEN 'D' THEN 'Full'
		                    WHEN 'I' THEN 'Differential'
		                    WHEN 'L' THEN 'Transaction Log' 
		                    END AS backup_type,
                    bset.backup_size,
                    bmed.physical_device_name
                    FROM  backupset bset INNER JOIN msdb.dbo.backupmediafamily bmed 
		                ON bset.media_set_id = bmed.media_set_id
                    Where backup_start_date > '" + dateParam?.Replace("'", "''") + @"'
		                    and bset.database_name in (SELECT [name] FROM MASTER.sys.databases WHERE database_id > 4)
                    ORDER BY bset.backup_set_id";
        }

        public static string GetRestoreHistory(string dateParam)
        {
            // Returns one row per restored file, newest restore first. A code not listed in the
            // CASE gives a NULL restore_type.
            return @"
                    use [msdb]
                    SELECT 
	                   rh.restore_date, 
	                   CASE rh.restore_type
			                WHEN 'D' THEN 'Database'
			                WHEN 'F' THEN 'File'
			                WHEN 'G' THEN 'Filegroup'
			                WHEN 'I' THEN 'Differential database'
			                WHEN 'L' THEN 'Log'
			                WHEN 'V' THEN 'Verify only'
			                WHEN 'R' THEN 'Revert'
	                   END AS restore_type,
	                   rh.destination_database_name,
	                   rf.destination_phys_name
                    FROM dbo.restorehistory rh 
	                   INNER JOIN restorefile rf
		                   ON rh.restore_history_id = rf.restore_history_id
                    Where restore_date > '" + dateParam?.Replace("'", "''") + @"'
                    ORDER BY  restore_date DESC";
        }
    }
}

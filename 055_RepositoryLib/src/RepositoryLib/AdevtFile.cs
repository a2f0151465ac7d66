/*
 * Represents one event file in the repository, identified by computer name, event log name, a
 * record-number range and a time range, all carried in the file name. The path constructor reduces
 * its argument to a bare file name and lets Repository.ParseEventFileName fill the six fields.
 * CreateFileName and CreateNewFileName go the other way and build names from those values.
 * Ordering uses only the start time, while equality checks all six fields.
 */
using System;
using PrivaLio;

namespace RepositoryLib
{
    public class AdevtFile : IComparable<AdevtFile>, IEquatable<AdevtFile>
    {
        public const string AUDIT_FILE_EXT = ".evt";

        public DateTime StartDateTime;
        public DateTime EndDateTime;
        public string ComputerName = String.Empty;
        public string EventLogName = String.Empty;
        public UInt32 StartRecordNumber;
        public UInt32 EndRecordNumber;

        public AdevtFile() { }
        public AdevtFile(string fileName)
        {
            fileName = fileName.Replace($"{AD_Fa_XmlCodes.ADEVT_DIR}\\{AD_Fa_XmlCodes.OUT_DIR}\\", AD_Fa_XmlCodes.AD_OUT_FOLDER);
            fileName = System.IO.Path.GetFileName(fileName);

            Repository.ParseEventFileName(fileName, out ComputerName, out EventLogName,
                out StartRecordNumber, out StartDateTime, out EndRecordNumber, out EndDateTime);

            EventLogName = EventLogName.Replace(AD_Fa_XmlCodes.AD_OUT_FOLDER, AD_Fa_XmlCodes.ADEVT_DIR +
                                                                              "\\" + AD_Fa_XmlCodes.OUT_DIR + "\\");
        }

        public int CompareTo(AdevtFile other)
        {
            // Only StartDateTime is compared, so two files with the same start time order as equal
            // here even when Equals returns false for them.
            return StartDateTime.CompareTo(other.StartDateTime);
        }

        public override string ToString()
        {
            string s = CreateFileName(ComputerName, EventLogName, StartRecordNumber, StartDateTime, EndRecordNumber,
                EndDateTime);
            return s;
        }

        public static string CreateFileName(string computerName, string eventLogName,
                                            UInt32 startRecordNumber, DateTime startDateTime,
                                            UInt32 endRecordNumber, DateTime endDateTime)
        {
            // For example, "PC1", "Security", 10, t1, 20, t2 produces
            // "\PC1\Security\10-<TimeToDWORD(t1)>-20-<TimeToDWORD(t2)>.evt".
            const string strFormat = "\\{0}\\{1}\\{2}-{3}-{4}-{5}.evt";
            return String.Format(strFormat, computerName, eventLogName,
                startRecordNumber, Repository.TimeToDWORD(startDateTime),
                endRecordNumber, Repository.TimeToDWORD(endDateTime));
        }

        public static string CreateNewFileName(string eventLogHex,
            UInt32 startRecordNumber, DateTime startDateTime,
            UInt32 endRecordNumber, DateTime endDateTime)
        {
            // This name has no computer or leading separator: just the given prefix, a backslash,
            // then the same four dash-separated numbers.
            const string strFormat = "{0}\\{1}-{2}-{3}-{4}.evt";
            return String.Format(strFormat, eventLogHex,
                startRecordNumber, Repository.TimeToDWORD(startDateTime),
                endRecordNumber, Repository.TimeToDWORD(endDateTime));
        }

        public bool Equals(AdevtFile other)
        {
            // Names are compared case-insensitively under the current culture, while times and
            // record numbers must match exactly.
            if (ComputerName.Equals(other.ComputerName, StringComparison.CurrentCultureIgnoreCase) &&
                EventLogName.Equals(other.EventLogName, StringComparison.CurrentCultureIgnoreCase)
                && StartDateTime.Equals(other.StartDateTime)
                && EndDateTime.Equals(other.EndDateTime)
                && StartRecordNumber == other.StartRecordNumber && EndRecordNumber == other.EndRecordNumber) return true;

            return false;
        }
    }
}

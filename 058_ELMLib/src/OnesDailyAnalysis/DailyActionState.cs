/*
 * Holds a date-time and a list of file names, saved as XML at a path the caller gives, between
 * runs. Load keeps the current values when the file is missing or cannot be read. Save only traces
 * a warning when it fails, so neither method throws.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PrivaLio;
using System.IO;

namespace ELMLib.OnesDailyAnalysis
{
    public class DailyActionState
    {
        public DateTime DateTime;
        public List<string> LastAdevtFiles = new List<string>();

        public DailyActionState()
        {
        }

        public void Load(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    DailyActionState daState = XmlUtility.XmlStr2Obj<DailyActionState>(File.ReadAllText(path));
                    // Both fields are copied only from a fully read object, so a failed read
                    // leaves this instance unchanged.
                    this.LastAdevtFiles = daState.LastAdevtFiles;
                    this.DateTime = daState.DateTime;
                }
            }
            catch (Exception)
            {
                Trace.TraceWarning("Cannot read DailyActionState object from file {0}. The object is null, processed from the beginning.", path);
            }
        }

        public void Save(string path)
        {
            try
            {
                XmlUtility.WriteToFile(XmlUtility.Obj2XmlStr<DailyActionState>(this), path);
            }
            catch (Exception)
            {
                Trace.TraceWarning("Cannot save DailyActionState object to file {0}.", path);
            }
        }
    }
}

/*
 * Reads an omit file into its meaningful lines, returning an empty list when the file does not
 * exist.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace FSCRLib.Omits
{
    public static class OmitReader
    {
        public static List<string> ReadOmitFile(string filePath)
        {
            List<string> list = new List<string>();
            if (File.Exists(filePath))
            {
                using (StreamReader input = new StreamReader(filePath))
                {
                    string line;
                    while ((line = input.ReadLine()) != null)
                    {
                        // Everything from the first # onward is cut, even a # inside a pattern.
                        if (line.Contains("#"))
                        {
                            line = line.Substring(0, line.IndexOf("#"));
                        }
                        // Lines that are blank after trimming are skipped, but kept lines are
                        // added untrimmed.
                        if (!string.IsNullOrEmpty(Funcs.TrimEmptyChars(line)))
                        {
                            list.Add(line);
                        }
                    }
                }
            }
            return list;
        }
    }
}

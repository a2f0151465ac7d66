using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The errors and warnings a collection leaves out of its reports: one text a line in the omission
/// file; a report text that holds one of them (any case) is omitted. No file omits nothing.
/// </summary>
public class Omission
{
    private readonly List<string> patterns = new List<string>();

    public Omission(string path)
    {
        if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            foreach (string line in File.ReadAllLines(path))
            {
                if (line.Trim().Length > 0)
                    patterns.Add(line.Trim());
            }
        }
    }

    public bool IsOmitErrOrWarning(string text)
    {
        if (string.IsNullOrEmpty(text))
            return false;
        return patterns.Exists(p => text.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0);
    }
}

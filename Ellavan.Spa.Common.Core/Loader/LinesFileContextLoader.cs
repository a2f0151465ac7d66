using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Ellavan.Spa.Common.Loader;

namespace Ellavan.Spa.Common.Core.Loader
{
    /// <summary>
    /// Reads a text file's lines as a set: trimmed, compared ignoring case; empty lines, comments
    /// ('#') and the template's list marker ("$$...$", what a new file holds) are skipped. A
    /// missing file gives an empty set.
    /// </summary>
    public class LinesFileContextLoader : IContextLoader<string, HashSet<string>>
    {
        public HashSet<string> Load(string context)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (string.IsNullOrEmpty(context) || !File.Exists(context))
            {
                return result;
            }
            foreach (var line in File.ReadAllLines(context).Select(x => x.Trim()).Where(x => x.Length > 0 && !x.StartsWith("#", StringComparison.Ordinal) && !x.StartsWith("$$", StringComparison.Ordinal)))
            {
                result.Add(line);
            }
            return result;
        }
    }

    /// <summary>
    /// Turns the loaded lines into numbers; lines that are no number are skipped.
    /// </summary>
    public class ConvertingStringToIntLoaderWrapper<C> : IContextLoader<C, HashSet<int>>
    {
        private readonly IContextLoader<C, HashSet<string>> loader;

        public ConvertingStringToIntLoaderWrapper(IContextLoader<C, HashSet<string>> loader)
        {
            if (loader == null) throw new ArgumentNullException("loader");
            this.loader = loader;
        }

        public HashSet<int> Load(C context)
        {
            var result = new HashSet<int>();
            foreach (var line in loader.Load(context))
            {
                int value;
                if (int.TryParse(line, NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
                {
                    result.Add(value);
                }
            }
            return result;
        }
    }
}

/*
 * Rewrites file-system paths from one base path onto each of a set of allowed move paths, by plain
 * string replacement. As a conveyer stage, it writes each incoming DetailsExt to the next stage
 * once per rewritten path. Each time, it overwrites the same object's FullPath before writing. The
 * static Convert does the mapping, and the other members reuse it for a single path or for the
 * first result.
 */
using System;
using System.Collections.Generic;
using FSCRLib.Streams.Util;
using FSCRLib.ShareAnalysis;

namespace FSCRLib
{
    internal class TreePathConverter : IOutputConveyer<DetailsExt>
    {
        #region fields

        private object syncRoot = new object();
        private IOutputConveyer<DetailsExt> output;
        private string basePath;
        private ICollection<string> moveAllowedPaths;
        #endregion

        #region .ctor

        public TreePathConverter(IOutputConveyer<DetailsExt> output, string osBasePath, ICollection<string> moveAllowedPaths)
        {
            this.output = output;
            basePath = osBasePath;
            this.moveAllowedPaths = moveAllowedPaths;
        }
        #endregion

        #region IOutputStream<FSObject> Members
        /// <summary> Write. </summary>
        public void Write(DetailsExt object_)
        {
            WriteConverted(object_);
        }

        private void WriteConverted(DetailsExt details)
        {
            // The same DetailsExt is reused, so after the loop its FullPath holds the last
            // converted path. With no allowed move paths, nothing is written downstream.
            foreach (string path in Convert(details.Details.FullPath, basePath, moveAllowedPaths))
            {
                details.Details.FullPath = path;
                if(output != null)
                {
                    output.Write(details);
                }
            }
        }

        /// <summary> Flushes internal buffers of inheriered stream to underlying stream. </summary>
        public void Flush()
        {
            if(output != null)
            {
                output.Flush();
            }
        }
        #endregion

        /// <summary> Returns the first converted path or the path itself. </summary>
        public string ConvertToFirstPath(string path)
        {
            var list = new List<string>(Convert(path));
            // An empty conversion list, which happens when there are no allowed move paths,
            // returns the input unchanged.
            if(list.Count == 0) return path;
            return list[0];
        }

        internal ICollection<string> Convert(string path)
        {
            return Convert(path, basePath, moveAllowedPaths);
        }

        internal static ICollection<string> Convert(string path, string basePath, ICollection<string> moveAllowedPaths)
        {
            var list = new List<string>();
            foreach (string allowedMovePath in moveAllowedPaths)
            {
                // Replace substitutes every occurrence, ordinal and case-sensitive, not just a
                // leading prefix. For example, path "C:\Data\a.txt" with base "C:\Data" and
                // allowed paths {"D:\Moved", "E:\Copy"} yields "D:\Moved\a.txt" and
                // "E:\Copy\a.txt".
                string newPath = path.Replace(Funcs.RemoveTrailingSlash(basePath), Funcs.RemoveTrailingSlash(allowedMovePath));
                list.Add(newPath);
            }
            return list;
        }
    }
}

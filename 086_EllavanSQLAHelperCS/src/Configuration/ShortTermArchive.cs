/*
 * Holds the short-term archive path and rejects null at construction; an empty path is still
 * accepted. GetShortTermArchiveSettings reads the path from ConfigurationHelper.GetShortTermPath.
 */
using System;
using Ellavan.SQLA.Common.Helpers;

namespace Ellavan.SQLA.Helper.CS.Configuration
{
    public class ShortTermArchive
    {
        private string _path;

        public ShortTermArchive(string path)
        {
            if (null == path)
                throw new ArgumentNullException("path");
            _path = path;
        }

        public string Path
        {
            get
            {
                return _path;
            }
        }

        public static ShortTermArchive GetShortTermArchiveSettings()
        {
            return new ShortTermArchive(ConfigurationHelper.GetShortTermPath());
        }
    }
}

/*
 * Base class for share events. It adds a local path, unescaped from StrParts after the inherited
 * parsing, and reads access masks as hexadecimal text.
 */
using System;
using System.Globalization;

namespace FSCRLib.EventAnalysis
{
    [Serializable]
    abstract class W2k8FileShareEvent : W2k8OaEvent
    {
        protected string LocalPathKey;

        private string localPath;

        public string LocalPath
        {
            get { return localPath; }
            set { localPath = value; }
        }

        public override void SetLine(string line)
        {
            base.SetLine(line);
            InitLocalPath();
        }

        protected void InitLocalPath()
        {
            string localPath = null;
            if (LocalPathKey != null)
            {
                if (StrParts.TryGetValue(LocalPathKey, out localPath))
                {
                    this.localPath = Funcs.UnescapeString(localPath);
                }
            }
        }

        protected override int ParseAccessMask(string mask)
        {
            // Strips every "0x" and parses the rest as hex, so "0x120089" gives 1179785. An
            // eight-digit value with the top bit set comes back negative, e.g. "0xFFFFFFFF" gives
            // -1.
            return int.Parse(mask.Replace("0x", string.Empty), NumberStyles.AllowHexSpecifier,
                CultureInfo.InvariantCulture);
        }
    }
}

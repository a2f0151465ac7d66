/*
 * Holds an autosave threshold either as a byte count or as a percentage, checked on construction
 * and parsed from text ending in a one-character suffix. Equality and hashing use the stored
 * number and format, so "1m" and "1024k" compare equal.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FSCRLib.NetAppFunctions.Helper.NonSdk
{
    class AutosaveThreshold
    {
        public enum ThresholdFormat : int
        {
            Bytes = 0,
            Percent = 1
        }

        private long myThreshold;
        private ThresholdFormat myFormat;

        /// <summary>
        /// Percent must be from 1 to 100. Bytes must be from 1 to 68719476736 (64 GiB) and a
        /// multiple of 1024. A format value outside the enum skips both checks.
        /// </summary>
        public AutosaveThreshold(long threshold, ThresholdFormat format)
        {
            ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(v.mv(912345320), threshold, null);
            switch (format)
            {
                case ThresholdFormat.Percent:
                    if (threshold > 100 || threshold < 1)
                        throw ex;
                    break;
                case ThresholdFormat.Bytes:
                    if (threshold > 68719476736 || threshold < 1 || threshold % 1024 != 0)
                        throw ex;
                    break;
            }
            myThreshold = threshold;
            myFormat = format;
        }

        public static AutosaveThreshold Parse(string value)
        {
            if (value.Length < 2)
                throw new ArgumentException(v.mv(912345240), v.mv(912345224));
            // The last character picks the unit: '%' means percent, while 'k', 'm' and 'g' scale
            // by powers of 1024. Any other character is dropped and the rest is read as bytes. For
            // example, "64g" gives 68719476736, the largest accepted value.
            char suffix = value[value.Length - 1];
            long val = long.Parse(value.Remove(value.Length - 1), CultureInfo.InvariantCulture);
            ThresholdFormat format = ThresholdFormat.Bytes;
            switch (suffix)
            {
                case '%':
                    format = ThresholdFormat.Percent;
                    break;
                case 'k':
                    val *= 1024;
                    break;
                case 'm':
                    val *= 1024 * 1024;
                    break;
                case 'g':
                    val *= 1024 * 1024 * 1024;
                    break;
            }
            return new AutosaveThreshold(val, format);
        }

        public long GetSizeInBytes(long totalBytes)
        {
            if (this.myFormat == ThresholdFormat.Bytes) return myThreshold;
            // Integer division comes first: 1050 total bytes at 10% gives 1050 / 100 = 10, times
            // 10 = 100.
            return totalBytes / 100 * this.myThreshold;
        }

        public override string ToString()
        {
            // Bytes are shown in kilobytes with a 'k' suffix; the multiple-of-1024 rule makes this
            // division exact.
            if (this.myFormat == ThresholdFormat.Bytes) return string.Format(CultureInfo.InvariantCulture, v.mv(912345277), this.myThreshold / 1024, 'k');
            return string.Format(CultureInfo.InvariantCulture, v.mv(912345277), this.myThreshold, '%');
        }

        public override bool Equals(object obj)
        {
            AutosaveThreshold other = obj as AutosaveThreshold;
            if (other == null)
                return false;
            return other.myThreshold == myThreshold && other.myFormat == myFormat;
        }

        public override int GetHashCode()
        {
            return this.myThreshold.GetHashCode() ^ this.myFormat.GetHashCode();
        }
    }
}

using System;
using System.Text;
using PrivaLio;

namespace sessioninterfaces
{
    /// <summary>
    /// Keeps passwords in settings files and tasks in the suite's encoded form (AD_Utils), so
    /// they are not stored as plain text.
    /// </summary>
    public static class EllaVanEncription
    {
        public static string Encrypt(string value)
        {
            return AD_Utils.EncodeString(value);
        }

        public static string Decrypt(string value)
        {
            return AD_Utils.DecodeString(value);
        }

        /// <summary>
        /// Base64 values are plain UTF-8 in Base64; the others are in the suite's encoded form.
        /// </summary>
        public static string Decrypt(string value, EllaVanEncryptionAlgorithmTypes algorithm)
        {
            if (algorithm == EllaVanEncryptionAlgorithmTypes.Base64)
                return Encoding.UTF8.GetString(Convert.FromBase64String(value));
            return AD_Utils.DecodeString(value);
        }
    }
}

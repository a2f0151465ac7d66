/*
 * Describes a notification recipient as an email address with an on/off flag; two recipients are
 * equal when their addresses match exactly, whatever their Enabled flags.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Ellavan.Spa.Services.Interfaces
{
    [Serializable]
    [DataContract]
    public class Recipient : IEquatable<Recipient>
    {
        public Recipient()
        {
            this.ResetEmail();
            this.Enabled = false;
        }

        [DataMember]
        public string Email { get; set; }

        [XmlAttribute]
        [DataMember]
        public bool Enabled { get; set; }

        #region Overrides of Object

        /// <summary>
        /// Hashes on Email alone to agree with Equals, so a hash set keeps one entry per address
        /// even when the Enabled flags differ.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Email.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as Recipient);
        }

        #endregion

        #region Implementation of IEquatable<Recipient>

        public bool Equals(Recipient other)
        {
            return (other != null &&
                    this.Email == other.Email);
        }

        #endregion

        private void ResetEmail()
        {
            this.Email = string.Empty;
        }

        #region Deserialization
        /// <summary>
        /// Runs after members are read; a missing email leaves Email null, which would make
        /// GetHashCode throw, so it falls back to an empty string.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            if (this.Email == null)
            {
                this.ResetEmail();
            }
        }
        #endregion
    }
}

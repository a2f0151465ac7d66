/*
 * Plain data-contract classes that carry audit information through serialization. One records a
 * single changed property with its old and new values as text. One holds an object property to
 * display, tagged with a visibility mask. One pairs an audit change with an optional membership
 * id. Apart from storing their values, they do nothing else; only DatabaseChange checks its input.
 */
using System;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Data.Audit
{
    /// <summary>
    /// One changed property: its name, display name, old and new values as strings, and a flag
    /// saying whether it holds several values. All five members are serialized.
    /// </summary>
    [DataContract]
    public class AuditChangeDetail
    {
        private string m_name;
        private string m_displayName;
        private string m_oldValue;
        private string m_newValue;
        private Boolean m_isMultipleValue;

        [DataMember]
        public string Name
        {
            get { return m_name; }
            set { m_name = value; }
        }

        [DataMember]
        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        [DataMember]
        public string OldValue
        {
            get { return m_oldValue; }
            set { m_oldValue = value; }
        }

        [DataMember]
        public string NewValue
        {
            get { return m_newValue; }
            set { m_newValue = value; }
        }

        [DataMember]
        public bool IsMultipleValue
        {
            get { return m_isMultipleValue; }
            set { m_isMultipleValue = value; }
        }
    }

    [DataContract]
    public class AuditObjectProperty
    {
        private string m_displayName;
        private string m_value;
        private VisibilityMasks m_visibility;
        private bool m_isObjProps;

        /// <summary>
        /// The constructor always sets IsObjProps to true, so every instance built in code starts
        /// flagged. A caller can clear the flag later through its public setter.
        /// </summary>
        public AuditObjectProperty(VisibilityMasks visibility)
        {
            this.Visibility = visibility;
            this.IsObjProps = true;
        }

        [DataMember]
        public string DisplayName
        {
            get { return m_displayName; }
            set { m_displayName = value; }
        }

        [DataMember]
        public string Value
        {
            get { return m_value; }
            set { m_value = value; }
        }

        [DataMember]
        public VisibilityMasks Visibility
        {
            get { return m_visibility; }
            set { m_visibility = value; }
        }

        [DataMember]
        public bool IsObjProps
        {
            get { return m_isObjProps; }
            set { m_isObjProps = value; }
        }
    }

    [DataContract]
    public class DatabaseChange
    {
        private AuditChange m_source;
        private Guid? m_membershipId;

        /// <summary>
        /// A null source is rejected, so every instance built through this constructor has a
        /// Source. The membership id may be null.
        /// </summary>
        public DatabaseChange(AuditChange source, Guid? membershipId)
        {
            if (source == null)
                throw new ArgumentNullException("source");

            Source = source;
            MembershipId = membershipId;
        }

        [DataMember]
        public AuditChange Source
        {
            get { return m_source; }
            // The setter is private, so outside code can read Source after construction but cannot
            // replace it.
            private set { m_source = value; }
        }

        [DataMember]
        public Guid? MembershipId
        {
            get { return m_membershipId; }
            set { m_membershipId = value; }
        }
    }
}

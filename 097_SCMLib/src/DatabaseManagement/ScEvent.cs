using System;
using System.Collections.Generic;

namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// One change of a server's configuration: what object (type, path), what happened, who did it
    /// and when, and the details of the properties it touched.
    /// </summary>
    [Serializable]
    public class ScEvent
    {
        private List<SubjectData> whoData = new List<SubjectData>();
        private List<IScDetail> details = new List<IScDetail>();

        public ChangeType ChangeType { get; set; }

        public string ObjectType { get; set; }

        /// <summary>
        /// The object's path as the archive shows it (with the server).
        /// </summary>
        public string ObjectPath { get; set; }

        /// <summary>
        /// The object's path on the server itself, when it differs.
        /// </summary>
        public string ObjectPathLocal { get; set; }

        /// <summary>
        /// Ties the records of one action together (empty when there is none).
        /// </summary>
        public Guid SubjectCorrelationId { get; set; }

        public List<SubjectData> WhoData
        {
            get { return whoData; }
        }

        public List<IScDetail> Details
        {
            get { return details; }
        }

        /// <summary>
        /// A copy with its own lists of subjects (copied) and details (shared items).
        /// </summary>
        public ScEvent Clone()
        {
            var copy = (ScEvent)MemberwiseClone();
            copy.whoData = new List<SubjectData>();
            foreach (var who in whoData)
                copy.whoData.Add(who.Clone());
            copy.details = new List<IScDetail>(details);
            return copy;
        }
    }

    /// <summary>
    /// An object of a state-in-time snapshot: its type, path and property values.
    /// </summary>
    [Serializable]
    public class ScObject
    {
        private List<ScObjectProperty> details = new List<ScObjectProperty>();

        public string ObjectType { get; set; }

        public string ObjectPath { get; set; }

        public List<ScObjectProperty> Details
        {
            get { return details; }
        }
    }

    /// <summary>
    /// A property of a snapshot object: its shown name, internal name and value.
    /// </summary>
    [Serializable]
    public class ScObjectProperty
    {
        public string Name { get; set; }
        public string InternalName { get; set; }
        public string Value { get; set; }
    }
}

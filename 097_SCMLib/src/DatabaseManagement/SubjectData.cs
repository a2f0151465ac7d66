using System;

namespace SCMLib.DatabaseManagement
{
    /// <summary>
    /// Who made a change and when, with how sure each of the two is.
    /// </summary>
    [Serializable]
    public class SubjectData
    {
        public SubjectData()
        {
        }

        public SubjectData(string who, DateTime when)
        {
            Who = who;
            When = when;
        }

        public string Who { get; set; }
        public DateTime When { get; set; }
        public PropertyAccuracy WhoAccuracy { get; set; }
        public PropertyAccuracy WhenAccuracy { get; set; }

        public SubjectData Clone()
        {
            return (SubjectData)MemberwiseClone();
        }
    }
}

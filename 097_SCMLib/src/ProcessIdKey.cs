using System;

namespace SCMLib
{
    internal class ProcessIdKey
    {
        private uint m_ProcessId;
        private string m_ProcessName;

        public ProcessIdKey(uint id, string name)
        {
            m_ProcessId = id;
            m_ProcessName = name;
        }

        public uint ProcessId
        {
            get { return m_ProcessId; }
        }

        public string ProcessName
        {
            get { return m_ProcessName; }
        }

        #region Overrides
        public override int GetHashCode()
        {
            // Only the id is hashed, because Equals compares names by prefix and equal keys must
            // hash alike.
            return m_ProcessId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            ProcessIdKey pk = obj as ProcessIdKey;
            if (pk == null)
                return false;
            // Names are compared only over the length of the shorter one, ignoring case, so "svc"
            // and "SVCHOST" with the same id count as equal. A null name throws here.
            int Length = Math.Min(m_ProcessName.Length, pk.m_ProcessName.Length);
            return StringComparer.OrdinalIgnoreCase.Equals(m_ProcessName.Substring(0, Length),
                pk.m_ProcessName.Substring(0, Length)) && m_ProcessId == pk.m_ProcessId;
        }
        #endregion
    }
}

/*
 * An immutable pair of a column name and an expression, marked serializable.
 */
using System;

namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
    [Serializable]
    public class DMLAuditColumn
    {
        private readonly string m_Name = string.Empty;
        private readonly string m_Expression = "1";

        /// <summary>
        /// Whatever is passed here, null included, replaces the field initializers.
        /// </summary>
        public DMLAuditColumn(string name, string expression)
        {
            m_Name = name;
            m_Expression = expression;
        }

        public string Name
        {
            get { return m_Name; }
        }

        public string Expression
        {
            get { return m_Expression; }
        }
    }
}

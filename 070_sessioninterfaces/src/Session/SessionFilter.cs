using System;
using sessioninterfaces.Sessions;
using sessioninterfaces.Filter;

namespace sessioninterfaces.Session
{
    /// <summary>
    /// <see cref="SessionFilter"/> is generic class used for creation filter and using it to obtain records from <see cref="SessionCollection&lt;T&gt;"/> 
    /// collection.
    /// 
    /// It using <see cref="ReflectiveFilter&lt;Source, Collection&gt;"/> object for filtering and call his methods to add clause and to filter data.
    /// 
    /// Acording with <see cref="ISession"/> interface it allow users to filter data in access audit records or logon/logoff records.
    /// </summary>
    /// <example>
    /// <code>
    /// SessionFilter&lt;AccessAuditRecord&gt; aaSessionFilter = new SessionFilter&lt;AccessAuditRecord&gt;();
    /// aaSessionFilter.AddFilter("MachineName", "A36", FilterClause.EqualString, FilterOperand.And);
    /// SessionCollection&lt;AccessAuditRecord&gt; aaSession = aaSessionFilter.Filter(accessauditsessionmanager.SessionCollection);
    /// AccessAuditSessionDataGridView dataGridView = new AccessAuditSessionDataGridView();
    /// dataGridView.SessionCollection == aaSession;
    /// </code>
    /// </example>
    public class SessionFilter<T> where T:ISession
    {
        /// <summary>
        /// Does all the filtering; this class only forwards calls to it.
        /// </summary>
        ReflectiveFilter<T, SessionCollection<T>> _filter;

        /// <summary>
        /// Initialize filter object
        /// </summary>
        public SessionFilter()
        {
            _filter = new ReflectiveFilter<T, SessionCollection<T>>();
        }

        /// <summary>
        /// Add filter clause with mixed operand.
        /// </summary>
        /// <param name="property">Session property used for filtering.</param>
        /// <param name="obj">Object witch compare with session propoperty.</param>
        /// <param name="fc">Clause used for filtering. Example: greater, less, equal, and so on.</param>
        /// <param name="fo">Operand witch used to concatenate expression. Example: and, or, not.</param>
        public void AddFilter(string property, IComparable obj, FilterClause fc, FilterOperand fo)
        {
            _filter.AddFilter(property, obj, fc, fo);
        }

        /// <summary>
        /// Add filter clause and set operand to end.
        /// </summary>
        /// <param name="property">Session property used for filtering.</param>
        /// <param name="obj">Object witch compare with session propoperty.</param>
        /// <param name="fc">Clause used for filtering. Example: greater, less, equal, and so on.</param>
        public void AddFilter(string property, IComparable obj, FilterClause fc)
        {
            // Uses the default operand that ReflectiveFilter applies for this overload.
            _filter.AddFilter(property, obj, fc);
        }

        /// <summary>
        /// Call method filter and return filtered collection.
        /// 
        /// Note, method should be called with clone collection and object!
        /// </summary>
        /// <param name="collection">Collection to filter.</param>
        /// <returns>Filtered collection.</returns>
        public SessionCollection<T> Filter(SessionCollection<T> collection)
        {
            // The result depends on the ReflectiveFilter clauses added so far, in the order they
            // were added.
            return _filter.Filter(collection);
        }
    }
}

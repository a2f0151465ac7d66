using System.Collections.Generic;
using System.Linq;
using Ellavan.ALE.Infrastructure.API.Extensions;

namespace Ellavan.ALE.Services.API.Queries
{
    /// <summary>
    /// Composable criteria to be executed in the single query, each item in a composition should be connected by logical operators.
    /// </summary>
    public abstract class ComposeCriteria : ICriteria
    {
        private readonly List<ICriteria> criteriaItems;

        /// <summary>
        /// Creates a new instance of the <see cref="ComposeCriteria"/> type.
        /// </summary>
        protected ComposeCriteria()
        {
            criteriaItems = new List<ICriteria>();
        }

        /// <summary>
        /// Gets criteria list.
        /// </summary>
        public IReadOnlyCollection<ICriteria> CriteriaList => criteriaItems;

        #region Implementation of IVisitiable

        /// <summary>
        /// Must invoke <see cref="ICriteriaVisitor.Visit(ComposeCriteria)"/>.
        /// </summary>
        /// <param name="visitor">A visitor.</param>
        public void Accept(ICriteriaVisitor visitor)
        {
            visitor.Visit(this);
        }

        #endregion

        /// <summary>
        /// Adds a criteria for the query.
        /// </summary>
        /// <param name="criteria">A criteria.</param>
        public void AddCriteria(ICriteria criteria)
        {
            // Read before any change so the operator checks below compare against the item that
            // was last accepted.
            var lastCriteria = criteriaItems.LastOrDefault();
            var operatorCriteria = criteria as LogicalOperator;
            if (operatorCriteria != null)
            {
                // An operator can never open a composition; it needs a criteria on its left.
                if (ListGuard.IsNotEmpty(criteriaItems))  //if we have criteria in the expression
                {
                    if (lastCriteria is LogicalOperator)    //and the last one is not a criteria, but an operator
                    {
                        // Two operators in a row collapse: a following And replaces the previous
                        // operator, while any other operator is silently dropped and the earlier
                        // one stays.
                        if (ReferenceEquals(operatorCriteria, LogicalOperator.And))
                            criteriaItems.RemoveAt(criteriaItems.Count - 1); //we replace the last operator with the new one
                        else
                            return; //however the "or" operator is forbidden since it doesn't bear any meaning logically
                    }
                }
                else
                    throw new BuildQueryException(StringTable.GetString(152089469));  //stating that there should be a criteria before the operator
            }
            else
            {
                // Null when the list is empty, so the first non-operator item is always accepted
                // by the type checks below.
                var lastCriteriaType = lastCriteria?.GetType();
                var criteriaPassedType = criteria.GetType();
                // Two criteria of the same type, or of types sharing a base class, cannot sit next
                // to each other without an operator between them. Both Criteria and
                // ExpressionCriteria derive directly from object, so with these types any two
                // adjacent non-operator items are rejected.
                if (lastCriteriaType == criteriaPassedType ||   //if the last criteria added and the one we're passing are of the same type
                    lastCriteriaType?.BaseType == criteriaPassedType.BaseType)  //or their type is inherited from the same parent
                    throw new BuildQueryException(StringTable.GetString(152089378));  //stating that there should be a logical operator before the next criteria
            }
            // Reached only when the item passed the checks, or when it is an operator that follows
            // a criteria.
            criteriaItems.Add(criteria);
        }
    }

    /// <summary>
    /// Composable criteria to be executed in the single query, each item in a composition should be connected by logical operators.
    /// </summary>
    /// <typeparam name="TItem">A type of item.</typeparam>
    public class ComposeCriteria<TItem> : ComposeCriteria
    {
        private readonly IQuery<TItem> query;

        /// <summary>
        /// Creates a new instance of the <see cref="ComposeCriteria{TItem}"/> type.
        /// </summary>
        /// <param name="query">A query.</param>
        public ComposeCriteria(IQuery<TItem> query)
        {
            this.query = query;
        }

        /// <summary>
        /// Execution is routed back through the owning query, so the clause holds no results of its
        /// own.
        /// </summary>
        internal IQuery<TItem> GetQuery() => query;

        /// <summary>
        /// Executes the query.
        /// </summary>
        /// <returns>A collection of objects.</returns>
        public IEnumerable<TItem> Execute() => GetQuery().Execute();

        /// <summary>
        /// Executes the query and returns one item.
        /// </summary>
        /// <returns>An object.</returns>
        public TItem ExecuteForOne() => GetQuery().ExecuteForOne();
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ALE.Services.API.Queries.Common
{
    /// <summary>
    /// A base query using a <see cref="IStringQueryBuilder"/> to build an execution string.
    /// </summary>
    /// <typeparam name="TItem">A type of an item of the collection.</typeparam>
    public abstract class StringBasedQuery<TItem> : IStringQuery<TItem>, IQuery<TItem>, ICriteriaVisitor, IDisposable
    {
        private readonly IStringQueryBuilder _builder;
        private readonly ICriteriaVisitor _connectedVisitor;
        private readonly ComposeCriteria<TItem> _composeCriteria;

        /// <summary>
        /// Creates a new instance of <see cref="StringBasedQuery{TItem}"/> type.
        /// </summary>
        /// <param name="builder">A string builder used by a collection.</param>
        public StringBasedQuery(IStringQueryBuilder builder)
        {
            _builder = builder;
            _composeCriteria = new ComposeCriteria<TItem>(this);
            // With no mapper, the query itself visits the criteria and fields pass through
            // unchanged.
            _connectedVisitor = this;
        }

        /// <summary>
        /// Creates a new instance of <see cref="StringBasedQuery{TItem}"/> type.
        /// </summary>
        /// <param name="funcCriteriaMapper">A function mapping a <see cref="Criteria"/> to a delegate passed to required by a data provider.
        /// E.g. when strings pass a criteria with the "f" field, you can transform the field to ("Filename" or "Name")
        /// using that delegate before it's passed to the collection.
        /// </param>
        /// <param name="builder">A string builder used by a collection.</param>
        public StringBasedQuery(Func<Criteria, Criteria> funcCriteriaMapper, IStringQueryBuilder builder)
        {
            _builder = builder;
            _composeCriteria = new ComposeCriteria<TItem>(this);
            // Field renaming happens in a wrapping visitor, which forwards to this query after
            // mapping each criteria.
            _connectedVisitor = new FieldsMapperVisitor(funcCriteriaMapper, this);
        }

        /// <summary>
        /// Gets a compositable clause.
        /// </summary>
        public ComposeCriteria<TItem> Clause => _composeCriteria;

        #region Implementation of IDisposable

        /// <summary>
        /// Disposes the items.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion

        #region Implementation of IStringQuery

        /// <summary>
        /// Executes the query, and returns the collection of items found.
        /// </summary>
        /// <returns>A collection of items.</returns>
        public virtual IEnumerable<TItem> Execute()
        {
            // Appends to a builder that is never reset, so a second Execute on the same query adds
            // to the string again.
            Clause.Accept(_connectedVisitor);
            var query = BuildQuery();
            return Execute(query);
        }

        /// <summary>
        /// Executes the query, and gets the first item.
        /// </summary>
        /// <param name="queryString">A string formatted query.</param>
        /// <returns>An object, or null.</returns>
        public virtual TItem ExecuteForOne(string queryString)
        {
            // Fetches the full result set and keeps only the first item.
            return Execute(queryString).FirstOrDefault();
        }

        /// <summary>
        /// Executes the query, and gets the first item.
        /// </summary>
        /// <returns>An object, or null.</returns>
        public virtual TItem ExecuteForOne()
        {
            return Execute().FirstOrDefault();
        }

        /// <summary>
        /// Executes the query, and returns the collection of items found.
        /// </summary>
        /// <param name="queryString">A string formatted query.</param>
        /// <returns>A collection of items.</returns>
        public abstract IEnumerable<TItem> Execute(string queryString);

        #endregion

        #region Implementation of ICriteriaVisitor

        void ICriteriaVisitor.Visit(Criteria o)
        {
            _builder.AddCriteria(o);
        }

        void ICriteriaVisitor.Visit(LogicalOperator o)
        {
            _builder.AddLogicalOperator(o.Operator);
        }

        void ICriteriaVisitor.Visit(ComposeCriteria o)
        {
            // The top-level clause is written without parentheses; only nested compositions become
            // groups.
            if (!ReferenceEquals(Clause, o))
                _builder.StartSet();
            foreach (var i in o.CriteriaList)
                i.Accept(_connectedVisitor);
            if (!ReferenceEquals(Clause, o))
                _builder.EndSet();
        }

        void ICriteriaVisitor.Visit(ExpressionCriteria o)
        {
            // Uses the identity mapper here; field renaming comes from the connected visitor the
            // result is sent to next.
            var result = o.ConvertTo(x => x);
            _connectedVisitor.Visit(result);
        }

        #endregion

        protected virtual void Dispose(bool disposing)
        {
        }

        protected string BuildQuery()
        {
            return _builder.BuildQuery();
        }
    }
}

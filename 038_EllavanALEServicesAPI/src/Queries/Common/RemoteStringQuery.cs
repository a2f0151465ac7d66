using System;
using System.Collections.Generic;
using System.Linq;

namespace Ellavan.ALE.Services.API.Queries.Common
{
    /// <summary>
    /// A string-based query executed on a remote source.
    /// </summary>
    /// <typeparam name="TArg">A type of data of the query.</typeparam>
    /// <typeparam name="TItem">A type of item for the result set.</typeparam>
    public class RemoteStringQuery<TArg, TItem> : StringBasedQuery<TItem>
    {
        private readonly TArg _argument;
        private readonly Remoting.IComponentProvider _computerProvider;

        /// <summary>
        /// Creates a new instance of the <see cref="RemoteStringQuery{TArg,TItem}"/> type.
        /// </summary>
        /// <param name="computerProvider">A computer provider to run queries on a remote computer.</param>
        /// <param name="funcCriteriaMapper">A function mapping a <see cref="ICriteria"/> from a delegate passed to required by a data provider.</param>
        /// <param name="builder">A builder of a string query.</param>
        /// <param name="argument">An argument of the query.</param>
        public RemoteStringQuery(Remoting.IComponentProvider computerProvider,
            Func<Criteria, Criteria> funcCriteriaMapper, IStringQueryBuilder builder, TArg argument)
            : base(funcCriteriaMapper, builder)
        {
            _argument = argument;
            _computerProvider = computerProvider;
        }

        /// <summary>
        /// Executes the query on the remote computer.
        /// </summary>
        /// <param name="queryString">A string-formatted query.</param>
        /// <returns>A collection of items.</returns>
        public override IEnumerable<TItem> Execute(string queryString)
        {
            // Always passes -1, so this query never runs inside a user session. The argument and
            // the built query string travel together in one QueryData.
            return _computerProvider.GetComponents<TItem, QueryData<TArg>>(-1, new QueryData<TArg>
            {
                Data = _argument,
                Query = queryString
            });
        }
    }
}

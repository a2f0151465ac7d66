/*
 * Incremental query-string builder: add criteria and logical operators, bracket groups with
 * StartSet and EndSet, then call BuildQuery.
 */
namespace Ellavan.ALE.Services.API.Queries.Common
{
	public interface IStringQueryBuilder
	{
		#region Public Methods and Operators

		void AddCriteria(Criteria criteria);

		void AddLogicalOperator(LogicalOperatorType logicalOperator);

		void StartSet();

		void EndSet();

		string BuildQuery();

		#endregion
	}
}

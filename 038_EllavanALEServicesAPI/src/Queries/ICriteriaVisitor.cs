/*
 * Visitor over four criteria node kinds; each node's Accept calls the matching Visit overload, as
 * LogicalOperator.Accept does with itself.
 */
using System.Linq.Expressions;

namespace Ellavan.ALE.Services.API.Queries
{
	public interface ICriteriaVisitor
	{
		#region Public Methods and Operators

		void Visit(Criteria criteria);

		void Visit(ComposeCriteria composeCriteria);

		void Visit(LogicalOperator logicalOperator);

		void Visit(ExpressionCriteria expressionCriteria);

		#endregion
	}
}

/*
 * The two logical connectives; LogicalOperator.GetOperator maps each value to its shared operator
 * instance.
 */
namespace Ellavan.ALE.Services.API.Queries
{
	public enum LogicalOperatorType
	{
		And,

		Or
	}
}

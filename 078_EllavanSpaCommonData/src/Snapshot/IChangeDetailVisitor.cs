/*
 * Visitor with one overload each for multi-value and single change details.
 */
namespace Ellavan.Spa.Common.Data.Snapshot
{
	public interface IChangeDetailVisitor
	{
		void Visit(MultiChangeDetail detail);

		void Visit(SingleChangeDetail detail);
	}
}

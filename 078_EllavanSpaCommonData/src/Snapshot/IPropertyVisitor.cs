/*
 * Visitor with one overload each for single and multiple snapshot properties.
 */
namespace Ellavan.Spa.Common.Data.Snapshot
{
	public interface IPropertyVisitor
	{
		void Visit(SingleProperty source);

		void Visit(MultipleProperty source);
	}
}

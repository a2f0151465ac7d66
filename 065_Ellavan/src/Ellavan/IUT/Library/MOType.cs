/*
 * Managed object kinds; None comes first, so it is the zero default.
 */
namespace Ellavan.IUT.Library
{
	public enum MoType
	{
		None,
		Domian,
		OU,
	};
}

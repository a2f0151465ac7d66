/*
 * Internal enumeration with two values, Normal and LicenseExpired, numbered from one.
 */
namespace Ellavan.SQLA.Collector.Mail
{
	internal enum XsltPack
	{
		Normal = 1,
		LicenseExpired = 2,
	}
}

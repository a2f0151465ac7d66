/*
 * Kinds of object a snapshot covers, with implicit values counting up from zero.
 */
namespace Ellavan.Spa.Common.Data.Snapshot
{
	public enum ObjectType
	{
		Farm,
		WebApplication,
		Server,
		SiteCollection,
		Service,
		FarmFeature,
		Solution,
		AnonymousPolicy,
		UserPolicy,
		PermissionPolicy
	}
}

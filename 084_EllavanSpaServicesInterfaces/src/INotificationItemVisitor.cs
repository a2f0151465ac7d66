/*
 * Visitor with one Visit overload per kind of notification settings: site, web, list and list
 * item.
 */
namespace Ellavan.Spa.Services.Interfaces
{
	public interface INotificationItemVisitor
	{
		void Visit(SiteNotificationItemSettings siteSettings);
		void Visit(WebNotificationItemSettings webSettings);
		void Visit(ListNotificationItemSettings listSettings);
		void Visit(ListItemNotificationItemSettings listItemSettings);
	}
}

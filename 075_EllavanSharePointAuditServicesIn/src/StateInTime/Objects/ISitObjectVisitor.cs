/*
 * A generic visitor over the snapshot object types, with one Visit overload for each of eight
 * kinds from farm down to file. Each call takes a caller-chosen context and returns the visitor's
 * result type.
 */
namespace Ellavan.SharePoint.Audit.Services.Interfaces.StateInTime.Objects
{
    public interface ISitObjectVisitor<TContext, TResult>
    {
        TResult Visit(TContext context, STFarm farm);
        TResult Visit(TContext context, STWebApplication webApp);
        TResult Visit(TContext context, STSiteCollection site);
        TResult Visit(TContext context, STWebSite web);
        TResult Visit(TContext context, STList list);
        TResult Visit(TContext context, STListItem listItem);
        TResult Visit(TContext context, STFolder folder);
        TResult Visit(TContext context, STFile file);
    }
}

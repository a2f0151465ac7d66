
/*
 * Declares a visitor over security audit events, one Visit overload each with a context argument.
 * It covers group creation, deletion and membership, site administrator membership, role
 * definitions, role bindings and inheritance, and user removal.
 */
namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    /// <summary>
    /// Adding an overload here obliges every implementing class to add a matching Visit method.
    /// </summary>
    public interface IContextSecurityEventVisitor<in TContext>
    {
        void Visit(TContext context, GroupCreateEvent source);

        void Visit(TContext context, GroupDeleteEvent source);

        void Visit(TContext context, GroupMemberAddEvent source);

        void Visit(TContext context, GroupMemberDeleteEvent source);

        void Visit(TContext context, SiteAdministratorsMemberAddEvent source);

        void Visit(TContext context, SiteAdministratorsMemberDeleteEvent source);

        void Visit(TContext context, RoleCreateEvent source);

        void Visit(TContext context, RoleDeleteEvent source);

        void Visit(TContext context, RoleModifyEvent source);

        void Visit(TContext context, RoleBreakInheritanceEvent source);

        void Visit(TContext context, RoleBindInheritEvent source);

        void Visit(TContext context, RoleBindBreakInheritEvent source);

        void Visit(TContext context, RoleBindUpdateEvent source);

        void Visit(TContext context, SCRemoveUserEvent source);
    }
}

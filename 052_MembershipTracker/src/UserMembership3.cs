/*
 * Holds one user's membership record. The id, user and collection time are set once in the
 * constructor. The group list is fetched from the groups provider by membership id on the first
 * read of Groups, then kept. Releasing managed resources disposes the provider.
 */
using System;
using System.Collections.Generic;
using MembershipTracker.Common;
using MembershipTracker.Interfaces.Data;

/// <summary>
/// Represents group membership for a given user.
/// </summary>
/// <exclude/>
internal sealed class UserMembership3 : DisposableObject, IUserMembership
{
    private readonly IMembershipListQuery _groupsProvider;
    private Guid userMembershipGuid;
    private DateTime collectionTime;
    private IUser2 user;
    private IList<IGroupMembership> groups;

    public UserMembership3(Guid id, IUser2 user, DateTime lastModified, IMembershipListQuery groupsProvider)
    {
        this.SetUserMembershipGuid(id);
        this.SetUser(user);
        this.SetCollectionTime(lastModified);
        this._groupsProvider = groupsProvider;
    }
    
    public Guid UserMembershipGuid => this.userMembershipGuid;
    
    private void SetUserMembershipGuid(Guid value)
    {
        this.userMembershipGuid = value;
    }
    
    public DateTime CollectionTime => this.collectionTime;
    
    private void SetCollectionTime(DateTime value)
    {
        this.collectionTime = value;
    }
    
    public IUser2 User => this.user;

    private void SetUser(IUser2 value)
    {
        this.user = value;
    }
    
    public IList<IGroupMembership> Groups
    {
        get
        {
            // Once a list is stored, later reads return that same instance. A provider that
            // returns null leaves the field null, so the next read queries again.
            return this.groups ?? (this.groups = this._groupsProvider.GetMemberships(this.UserMembershipGuid));
        }
    }

    protected override void ReleaseManagedResources()
    {
        // The provider is disposed here, so it belongs to this object and must not be shared with
        // a membership that outlives it.
        this._groupsProvider.Dispose();
        base.ReleaseManagedResources();
    }
}

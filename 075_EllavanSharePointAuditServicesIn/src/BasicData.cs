/*
 * Defines data-contract classes that carry audit data about features, permission policies,
 * accounts, service instances, services, site quotas, databases and solutions. FeatureData,
 * PermissionPolicyData and SolutionData derive from ObjectIdentifier, which holds an Id and a
 * ServerObjectStatus, and their Equals and GetHashCode chain to the base versions first. Each
 * class supplies value equality together with a hash that starts at 19 and folds in each field as
 * hash*31+fieldHash inside unchecked, so overflow wraps instead of throwing. Because
 * DataContractSerializer does not run constructors, OnDeserialized hooks put back default
 * ObjectStatus or Account values when those members were absent from the payload.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Principal;
namespace Ellavan.SharePoint.Audit.Services.Interfaces
{
    [DataContract]
    public class FeatureData : ObjectIdentifier, IEquatable<FeatureData> 
    {
        [DataMember(IsRequired=true)]
        public string Name {get;set;}

        [DataMember(IsRequired=true)]
        public FeatureStatus Status {get;set;}

        /// <summary>
        /// Only Id and Status are set here, so Name starts as null; Equals and GetHashCode both
        /// tolerate a null Name.
        /// </summary>
        public FeatureData(Guid id, FeatureStatus status) : base(id)
        {
           Status=status;
        }
         
        #region IEquatable

        public bool Equals(FeatureData other)
        {
            // The base comparison covers Id and LoadError, so two features that differ only in
            // those are still unequal.
            return other != null
                && base.Equals(other)
                && String.Equals(Name, other.Name) 
                && Status==other.Status ;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FeatureData);
        }

        public override int GetHashCode()
        {
            // Mirrors Equals field for field, so equal features produce equal hashes; a null Name
            // is skipped rather than hashed.
            var hash = 19;
            unchecked
            {
                hash = hash*31 + base.GetHashCode();
                if (Name != null) hash = hash*31 + Name.GetHashCode();
                hash = hash*31 + Status.GetHashCode();
            }
            return hash;
        }

        #endregion
    }
   
    /// <summary>
    /// Base for loadable server objects: pairs an identity Guid with a ServerObjectStatus that
    /// records whether content was loaded and any load error.
    /// </summary>
    [DataContract]
    public class ObjectIdentifier : ISupportPartiallyLoad, IEquatable<ObjectIdentifier>
    {

        public ObjectIdentifier(Guid id)
        {
            Id = id;
            // Sets a fresh status so ObjectStatus is never null after construction; LoadError,
            // IsPartiallyLoad and GetHashCode all read through it.
            ResetStatus();
        }

        public ObjectIdentifier(ObjectIdentifier other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            Id = other.Id;
            // Builds a new ServerObjectStatus from the source's status, so the copy does not hold
            // the same status instance as the original.
            ObjectStatus = new ServerObjectStatus(other.ObjectStatus);
        }

        [DataMember(IsRequired=true)]
        public Guid Id {get;set;}

        [DataMember]
        public ServerObjectStatus ObjectStatus { get; set; }


        public override bool Equals(object obj)
        {
            return Equals(obj as ObjectIdentifier);
        }

        /// <summary>
        /// Uses the same two inputs as Equals. For example, with LoadError null the result is 19*31
        /// + Id.GetHashCode(), that is 589 plus the Guid hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 19;
                hash = hash * 31 + Id.GetHashCode();
                if (LoadError != null) hash = hash * 31 + LoadError.GetHashCode();
                return hash;
            }
        }

        #region IEquatable

        /// <summary>
        /// Equality is by Id and load error text only; other parts of ObjectStatus, such as whether
        /// content was loaded, do not take part.
        /// </summary>
        public bool Equals(ObjectIdentifier other)
        {
            return other != null
                  && Id == other.Id
                  && string.Equals(LoadError, other.LoadError);
        }

        #endregion

        #region ISupportPartiallyLoad

        public void ResetStatus()
        {
            ObjectStatus = new ServerObjectStatus();
        }

        /// <summary>
        /// DataContractSerializer skips constructors, so an incoming object with no ObjectStatus
        /// member would otherwise keep null and make the LoadError and IsPartiallyLoad getters
        /// throw.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (ObjectStatus == null)
                ResetStatus();
        }

        /// <summary>
        /// True while the status reports that content has not been loaded.
        /// </summary>
        public bool IsPartiallyLoad
        {
            get { return !ObjectStatus.IsContentLoaded; }
        }

        public string LoadError{
            get { return ObjectStatus.LoadError; }
        }

        #endregion

      
    }
    
    [DataContract]
    public class PermissionPolicyData : ObjectIdentifier, IEquatable<PermissionPolicyData>
    {
        [DataMember(IsRequired=true)]
        public string Name { get; set; }

        [DataMember(IsRequired=true)]
        public RolePermissions GrantPermissions { get; set; }

        [DataMember(IsRequired=true)]
        public RolePermissions DenyPermissions { get; set; }

        [DataMember(IsRequired=true)]
        public bool IsSiteAdmin { get; set; }

        [DataMember(IsRequired=true)]
        public bool IsSiteAuditor { get; set; }

        public PermissionPolicyData(Guid id, string name) : base(id)
        {
            Name = name;
        }

        /// <summary>
        /// The base copy constructor already copies Id and status; this one copies the policy
        /// fields. RolePermissions values are assigned directly rather than rebuilt.
        /// </summary>
        public PermissionPolicyData(PermissionPolicyData other): base(other)
        {
            if (other == null)
                throw new ArgumentNullException("other");
            Name = other.Name;
            GrantPermissions = other.GrantPermissions;
            DenyPermissions = other.DenyPermissions;
            IsSiteAdmin = other.IsSiteAdmin;
            IsSiteAuditor = other.IsSiteAuditor;
        }


        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as PermissionPolicyData);
        }

        /// <summary>
        /// Folds the base hash, then every policy field in the same order that Equals compares
        /// them.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 19;
                hash = hash * 31 + base.GetHashCode();
                hash = hash * 31 + Name.GetHashCode();
                hash = hash * 31 + GrantPermissions.GetHashCode();
                hash = hash * 31 + DenyPermissions.GetHashCode();
                hash = hash * 31 + IsSiteAdmin.GetHashCode();
                hash = hash * 31 + IsSiteAuditor.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Grant and deny permissions are compared through their own Equals, and both flags must
        /// match as well.
        /// </summary>
        public bool Equals(PermissionPolicyData other)
        {
            return other != null
                && base.Equals(other)
                && string.Equals(Name, other.Name)
                && GrantPermissions.Equals(other.GrantPermissions) 
                && DenyPermissions.Equals(other.DenyPermissions) 
                && IsSiteAdmin==other.IsSiteAdmin 
                && IsSiteAuditor==other.IsSiteAuditor;
        }

        #endregion
    }
    
    /// <summary>
    /// Holds an account as a name plus the string form of its security identifier, so it serializes
    /// without SecurityIdentifier itself.
    /// </summary>
    [DataContract]
    public class SharePointAccount : IEquatable<SharePointAccount>
    {
        [DataMember]
        public string Name { get; set; }

        [DataMember]
        public string Sid { set; get; }

        public SharePointAccount(SecurityIdentifier sid, string name)
        {
            if(sid==null)
                throw new ArgumentNullException("sid");
            // SecurityIdentifier.Value is the SDDL text form, so two accounts with the same SID
            // compare equal through an ordinal string comparison.
            Sid = sid.Value;
            Name = name;
        }

        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as SharePointAccount);
        }

        public bool Equals(SharePointAccount other)
        {
            // Both Name and Sid must match; a null on both sides counts as a match through
            // String.Equals.
            return other != null
                && String.Equals(Name, other.Name) 
                && String.Equals(Sid, other.Sid);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 19;
                // Null Sid or Name values are skipped, so an account whose fields are both null
                // hashes to 19.
                if (Sid != null) hash = hash * 31 + Sid.GetHashCode();
                if (Name != null) hash = hash * 31 + Name.GetHashCode();
                return hash;
            }
        }

        #endregion
    }
    
    [DataContract]
    public class ServiceInstanceData : IEquatable<ServiceInstanceData>
    {
        [DataMember(IsRequired=true)]
        public Guid Id { get; set; }

        [DataMember(IsRequired=true)]
        public string Name { set; get; }

        /// <summary>
        /// The constructor does not set Status, so it keeps the default value of ObjectStatus until
        /// it is assigned.
        /// </summary>
        [DataMember(IsRequired=true)]
        public ObjectStatus Status { get; set; }


        public ServiceInstanceData(Guid id, string name)
        {
            Id = id;
            Name = name;
        }

        #region IEquatable

        public bool Equals(ServiceInstanceData other)
        {
            if (other == null)
                return false;
            return Id.Equals(other.Id) &&
                   string.Equals(Name, other.Name) &&
                   Status.Equals(other.Status);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as ServiceInstanceData);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 19;
                hash = hash * 31 + Id.GetHashCode();
                if (Name != null) hash = hash * 31 + Name.GetHashCode();
                hash = hash * 31 + Status.GetHashCode();
                return hash;
            }
        }

        #endregion
    }

    
    /// <summary>
    /// Describes a service by Id, name, type and the account it runs under. Account is kept
    /// non-null so that Equals and GetHashCode can call it directly.
    /// </summary>
    [DataContract]
    public class ServiceData : IEquatable<ServiceData>
    {

        public ServiceData(Guid id, ServiceType type)
        {
            Id = id;
            ServiceType = type;
            // Gives every new service a placeholder account before any real one is assigned.
            ResetAccount();
        }

        [DataMember(IsRequired=true)]
        public Guid Id { get; set; }

        [DataMember(IsRequired=true)]
        public string Name { set; get; }

        [DataMember(IsRequired=true)]
        public ServiceType ServiceType { get; set; }

        [DataMember(IsRequired=true)]
        public SharePointAccount Account { get; set; }

        #region IEquatable

        public override bool Equals(object obj)
        {
            return Equals(obj as ServiceData);
        }

        public bool Equals(ServiceData other)
        {
            if (other == null)
                return false;
            // Account.Equals is called on this instance's account, which relies on the non-null
            // invariant set up by the constructor and OnDeserialized.
            return Id.Equals(other.Id) &&
                   string.Equals(Name, other.Name) &&
                   ServiceType.Equals(other.ServiceType) &&
                   Account.Equals(other.Account);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 19;
                hash = hash * 31 + Id.GetHashCode();
                if (Name != null) hash = hash * 31 + Name.GetHashCode();
                hash = hash * 31 + ServiceType.GetHashCode();
                hash = hash * 31 + Account.GetHashCode();
                return hash;
            }
        }

        #endregion


        /// <summary>
        /// The placeholder is the well-known NullSid identity with a null name, which stands for
        /// "no account".
        /// </summary>
        private void ResetAccount()
        {
            Account = new SharePointAccount(new SecurityIdentifier(WellKnownSidType.NullSid, null), null);
        }

        /// <summary>
        /// Restores the placeholder when the serialized data carried no Account, since constructors
        /// are not run on deserialization.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext ctx)
        {
            if (Account == null)
                ResetAccount();
        }

    }
    

    [DataContract]
    public class SiteQuota : IEquatable<SiteQuota>
    {

        [DataMember(IsRequired = true)]
        public long StorageMaximumLevel { get; set; }
        [DataMember(IsRequired = true)]
        public long StorageWarningLevel { get; set; }
        [DataMember(IsRequired = true)]
        public double UserCodeMaximumLevel { get; set; }
        [DataMember(IsRequired = true)]
        public double UserCodeWarningLevel { get; set; }
        [DataMember(IsRequired = true)]
        public string Template { get; set; }

        /// <summary>
        /// Zero limits and an empty Template make an all-default quota; the non-null Template is
        /// what lets GetHashCode call Template.GetHashCode safely.
        /// </summary>
        public SiteQuota()
        {
            Template = string.Empty;
            StorageMaximumLevel = 0;
            StorageWarningLevel = 0;
            UserCodeMaximumLevel = 0;
            UserCodeWarningLevel = 0;

        }


        #region IEquatable

        public bool Equals(SiteQuota other)
        {
            return other != null
                   && StorageMaximumLevel.Equals(other.StorageMaximumLevel) &&
                   StorageWarningLevel.Equals(other.StorageWarningLevel) &&
                   UserCodeMaximumLevel.Equals(other.UserCodeMaximumLevel) &&
                   UserCodeWarningLevel.Equals(other.UserCodeWarningLevel) &&
                   String.Equals(Template, other.Template)
           ;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SiteQuota);
        }

        /// <summary>
        /// For the defaults, every zero long and double hashes to 0, so the value before Template
        /// is 19*31^4 = 17546899; Template's string hash is then folded in.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 19;
                hash = hash*31 + StorageMaximumLevel.GetHashCode();
                hash = hash*31 + StorageWarningLevel.GetHashCode();
                hash = hash*31 + UserCodeMaximumLevel.GetHashCode();
                hash = hash*31 + UserCodeWarningLevel.GetHashCode();
                hash = hash*31 + Template.GetHashCode();
                return hash;
            }
        }

        #endregion
    }
    
    [DataContract]
    public class DatabaseInfo : IEquatable<DatabaseInfo>
    {
        [DataMember(IsRequired=true)]
        public string Server { get; set; }
        [DataMember(IsRequired=true)]
        public string Database { get; set; }
       
        /// <summary>
        /// Empty strings instead of null keep GetHashCode, which hashes both fields
        /// unconditionally, from meeting a null.
        /// </summary>
        public DatabaseInfo()
        {
            Server = string.Empty;
            Database = string.Empty;
        }


        #region IEquatable

        /// <summary>
        /// Server and database names are compared ordinally and case-sensitively.
        /// </summary>
        public bool Equals(DatabaseInfo other)
        {
            return other != null &&
                   String.Equals(Server, other.Server) &&
                   String.Equals(Database, other.Database);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DatabaseInfo);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 19;
                hash = hash*31 + Server.GetHashCode();
                hash = hash*31 + Database.GetHashCode();
                return hash;
            }
        }

        #endregion
    }

    [DataContract]
    public class SolutionData : ObjectIdentifier, IEquatable<SolutionData>
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public SolutionDeploymentState DeploymentState{ get; set; }

        [DataMember]
        public DateTime LastOperationTime { get; set; }


        public SolutionData(Guid id, string name): base(id)
        {
            Name = name;
            // The operation time starts at the earliest DateTime value instead of being left
            // unset.
            LastOperationTime = DateTime.MinValue.ToUniversalTime();
        }

        #region IEquatable

        public bool Equals(SolutionData other)
        {
            // DateTime == compares ticks and ignores Kind, so both sides are first converted to
            // UTC; a Local and a Utc value for the same instant therefore compare equal.
            return other != null &&
                   base.Equals(other) &&
                   DeploymentState.Equals(other.DeploymentState) &&
                   String.Equals(Name, other.Name) &&
                   LastOperationTime.ToUniversalTime() == other.LastOperationTime.ToUniversalTime();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SolutionData);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = 19;
                hash = hash*31 + base.GetHashCode();
                if (Name != null) hash = hash*31 + Name.GetHashCode();
                hash = hash*31 + DeploymentState.GetHashCode();
                // Hashes the UTC-converted time so that objects equal under the UTC comparison
                // above also produce the same hash.
                hash = hash*31 + LastOperationTime.ToUniversalTime().GetHashCode();
                return hash;
            }
        }

        #endregion
    }

}

// Stands in for SharePoint's principals, role definitions and assignments, elevation, claims and
// the audit log (Microsoft.SharePoint, .Administration.Claims): kept in memory per site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPException : Exception
    {
        public SPException() { }
        public SPException(string message) : base(message) { }
        public SPException(string message, Exception inner) : base(message, inner) { }
    }

    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        /// <summary>Runs the code; here every caller already has the farm account's rights.</summary>
        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            secureCode();
        }
    }

    public class SPPrincipal
    {
        public int ID { get; set; }
        public string Name { get; set; }
        public string LoginName { get; set; }
    }

    public class SPUser : SPPrincipal
    {
        public string Sid { get; set; }
        public string Email { get; set; }
        public bool IsDomainGroup { get; set; }
        public bool IsSiteAdmin { get; set; }
    }

    public class SPGroup : SPPrincipal
    {
        internal readonly List<SPUser> Members = new List<SPUser>();
        public SPUserCollection Users { get { return new SPUserCollection(Members); } }
    }

    public class SPUserCollection : IEnumerable<SPUser>
    {
        private readonly List<SPUser> users;
        internal SPUserCollection(List<SPUser> users) { this.users = users; }
        public int Count { get { return users.Count; } }
        public SPUser this[int index] { get { return users[index]; } }
        public SPUser this[string loginName] { get { return users.First(u => string.Equals(u.LoginName, loginName, StringComparison.OrdinalIgnoreCase)); } }
        public SPUser GetByID(int id) { return users.First(u => u.ID == id); }
        public IEnumerator<SPUser> GetEnumerator() { return users.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPGroupCollection : IEnumerable<SPGroup>
    {
        private readonly List<SPGroup> groups;
        internal SPGroupCollection(List<SPGroup> groups) { this.groups = groups; }
        public int Count { get { return groups.Count; } }
        public SPGroup this[string name] { get { return groups.First(g => g.Name == name); } }
        public SPGroup GetByID(int id) { return groups.First(g => g.ID == id); }
        public IEnumerator<SPGroup> GetEnumerator() { return groups.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleDefinition
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public SPBasePermissions BasePermissions { get; set; }
    }

    public class SPRoleDefinitionCollection : IEnumerable<SPRoleDefinition>
    {
        private readonly List<SPRoleDefinition> roles;
        internal SPRoleDefinitionCollection(List<SPRoleDefinition> roles) { this.roles = roles; }
        public int Count { get { return roles.Count; } }
        public SPRoleDefinition this[string name] { get { return roles.First(r => r.Name == name); } }
        public SPRoleDefinition GetById(int id) { return roles.First(r => r.Id == id); }
        public IEnumerator<SPRoleDefinition> GetEnumerator() { return roles.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPRoleAssignment
    {
        public SPPrincipal Member { get; set; }
        public List<SPRoleDefinition> RoleDefinitionBindings { get; } = new List<SPRoleDefinition>();
    }

    public class SPRoleAssignmentCollection : List<SPRoleAssignment>
    {
    }

    public class SPAuditEntry
    {
        public Guid SiteId { get; set; }
        public Guid ItemId { get; set; }
        public SPAuditItemType ItemType { get; set; }
        public int UserId { get; set; }
        public string DocLocation { get; set; }
        public DateTime Occurred { get; set; }
        public SPAuditEventType Event { get; set; }
        public string EventName { get; set; }
        public string SourceName { get; set; }
        public string EventData { get; set; }
    }

    public class SPAuditEntryCollection : List<SPAuditEntry>
    {
    }

    public class SPAuditQuery
    {
        internal readonly SPSite Site;
        internal readonly List<SPAuditEventType> Events = new List<SPAuditEventType>();
        internal DateTime? Start, End;

        public SPAuditQuery(SPSite site)
        {
            Site = site;
        }

        public uint RowLimit { get; set; }
        public bool? HasMoreItems { get; internal set; }

        public void AddEventRestriction(SPAuditEventType type) { Events.Add(type); }
        public void SetRangeStart(DateTime start) { Start = start; }
        public void SetRangeEnd(DateTime end) { End = end; }
    }

    /// <summary>The audit settings of a site, web or list, and the site's audit log.</summary>
    public class SPAudit
    {
        private readonly SiteData site;
        private readonly string location;
        private readonly SPAuditItemType itemType;
        private readonly Func<Guid> itemId;

        internal SPAudit(SiteData site, string location, SPAuditItemType itemType, Func<Guid> itemId)
        {
            this.site = site;
            this.location = location;
            this.itemType = itemType;
            this.itemId = itemId;
        }

        public SPAuditMaskType AuditFlags { get; set; }
        public bool UseAuditFlagCache { get; set; }

        public void Update()
        {
        }

        public SPAuditEntryCollection GetEntries()
        {
            return GetEntries(new SPAuditQuery(new SPSite(site)));
        }

        /// <summary>The entries of the site's log in the query's range and events, oldest first, up to RowLimit.</summary>
        public SPAuditEntryCollection GetEntries(SPAuditQuery query)
        {
            var entries = site.AuditLog
                .Where(e => (query.Start == null || e.Occurred >= query.Start) && (query.End == null || e.Occurred <= query.End))
                .Where(e => query.Events.Count == 0 || query.Events.Contains(e.Event))
                .OrderBy(e => e.Occurred).ToList();
            var result = new SPAuditEntryCollection();
            result.AddRange(query.RowLimit > 0 ? entries.Take((int)query.RowLimit) : entries);
            query.HasMoreItems = result.Count < entries.Count;
            return result;
        }

        /// <summary>Deletes the entries that occurred before the date; gives their number.</summary>
        public int DeleteEntries(DateTime deleteEndDate)
        {
            return site.AuditLog.RemoveAll(e => e.Occurred < deleteEndDate);
        }

        public void WriteAuditEvent(SPAuditEventType eventType, string sourceName, string eventData)
        {
            Write(eventType, eventType.ToString(), sourceName, eventData);
        }

        public void WriteAuditEvent(string eventName, string sourceName, string eventData)
        {
            Write(SPAuditEventType.Custom, eventName, sourceName, eventData);
        }

        public void WriteAuditEventUnlimitedData(SPAuditEventType eventType, string sourceName, string eventData)
        {
            Write(eventType, eventType.ToString(), sourceName, eventData);
        }

        public void WriteAuditEventUnlimitedData(string eventName, string sourceName, string eventData)
        {
            Write(SPAuditEventType.Custom, eventName, sourceName, eventData);
        }

        internal void Write(SPAuditEventType eventType, string eventName, string sourceName, string eventData)
        {
            lock (site.AuditLog)
            {
                var last = site.AuditLog.Count > 0 ? site.AuditLog[site.AuditLog.Count - 1].Occurred : DateTime.MinValue;
                var now = DateTime.UtcNow;
                site.AuditLog.Add(new SPAuditEntry
                {
                    SiteId = site.Id, ItemId = itemId(), ItemType = itemType, DocLocation = location, Event = eventType,
                    EventName = eventName, SourceName = sourceName, EventData = eventData,
                    Occurred = now > last ? now : last.AddTicks(1), UserId = 1073741823
                });
            }
        }

        /// <summary>Writes the entry when the flags audit it (SharePoint does it for the operations it audits).</summary>
        internal void Audited(SPAuditMaskType mask, SPAuditEventType eventType, string eventData)
        {
            if ((AuditFlags & mask) != 0)
                Write(eventType, eventType.ToString(), null, eventData);
        }
    }
}

namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPClaim
    {
        public SPClaim(string claimType, string value, string valueType, string originalIssuer)
        {
            ClaimType = claimType;
            Value = value;
            OriginalIssuer = originalIssuer;
        }

        public string ClaimType { get; private set; }
        public string Value { get; private set; }
        public string OriginalIssuer { get; private set; }
    }

    /// <summary>Encoded claims of the form "i:0#.w|DOMAIN\user": identity, issuer kind and value.</summary>
    public class SPClaimProviderManager
    {
        public static SPClaimProviderManager Local { get; } = new SPClaimProviderManager();

        public static bool IsEncodedClaim(string value)
        {
            return value != null && value.Length > 5 && value[1] == ':' && value.IndexOf('|') > 0;
        }

        public string ConvertClaimToIdentifier(string encodedClaim)
        {
            return IsEncodedClaim(encodedClaim) ? DecodeClaim(encodedClaim).Value : encodedClaim;
        }

        public SPClaim DecodeClaim(string encodedClaim)
        {
            if (!IsEncodedClaim(encodedClaim))
                throw new ArgumentException("Not an encoded claim.", "encodedClaim");
            var bar = encodedClaim.IndexOf('|');
            var head = encodedClaim.Substring(0, bar);
            var issuer = head.EndsWith(".w") ? "windows" : head.EndsWith(".f") ? "forms:" : head.EndsWith(".t") ? "trusted:" : "SecurityTokenService";
            return new SPClaim("http://schemas.microsoft.com/sharepoint/2009/08/claims/userlogonname", encodedClaim.Substring(bar + 1), "string", issuer);
        }
    }

    public static class SPOriginalIssuers
    {
        public static SPOriginalIssuerType GetIssuerType(string originalIssuer)
        {
            if (originalIssuer == null) return SPOriginalIssuerType.Unknown;
            if (originalIssuer == "windows") return SPOriginalIssuerType.Windows;
            if (originalIssuer.StartsWith("forms:")) return SPOriginalIssuerType.Forms;
            if (originalIssuer.StartsWith("trusted:")) return SPOriginalIssuerType.TrustedProvider;
            if (originalIssuer.StartsWith("ClaimProvider:")) return SPOriginalIssuerType.ClaimProvider;
            if (originalIssuer == "SecurityTokenService") return SPOriginalIssuerType.SecurityTokenService;
            return SPOriginalIssuerType.Unknown;
        }
    }
}

namespace Microsoft.SharePoint.Utilities
{
    public static class SPUtility
    {
        /// <summary>The icon file of the web's template and its alternate text.</summary>
        public static System.Web.UI.Pair MapWebToIcon(SPWeb web)
        {
            return new System.Web.UI.Pair(web.IsRootWeb ? "sts_site16.gif" : "sts_web16.gif", web.Title);
        }
    }
}

namespace Microsoft.SharePoint.UserCode
{
    public class SPBlockedSolution
    {
        public string FileName { get; set; }
        public string Message { get; set; }
        public string Signature { get; set; }
    }

    public class SPUserCodeService : SPService
    {
        public SPUserCodeService(SPFarm farm)
            : base("SPUserCodeV4", farm)
        {
        }

        public IEnumerable<SPBlockedSolution> BlockedSolutions
        {
            get { return Farm.BlockedSolutions.Select(b => new SPBlockedSolution { FileName = b.FileName, Message = b.Message, Signature = b.Signature }); }
        }
    }
}

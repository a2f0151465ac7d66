using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Audit;
using Ellavan.Spa.Common.Data.Snapshot;

namespace Ellavan.Spa.Core
{
    /// <summary>
    /// Turns the collected SharePoint events and snapshot changes into audit changes: the common
    /// fields (who, when, where, the client's address) from the record, the rest from the change
    /// builder of its kind.
    /// </summary>
    public class AuditChangeFactory :
        IContextCreationPolicy<AuditChange, Event>,
        IContextCreationPolicy<AuditChange, SecurityEvent>,
        IContextCreationPolicy<AuditChange, ViewEvent>,
        IContextCreationPolicy<AuditChange, SnapshotChange>
    {
        private readonly Audit.AuditEventChangeBuilder auditBuilder;
        private readonly Audit.SecurityEventChangeBuilder securityBuilder;
        private readonly Audit.ViewEventChangeBuilder viewBuilder;
        private readonly Audit.IAuditObjectPropertiesBuilder propertiesBuilder;

        public AuditChangeFactory(IFormatProvider formatProvider, VisibilityMasks visibilityMasks)
        {
            auditBuilder = new Audit.AuditEventChangeBuilder(visibilityMasks);
            securityBuilder = new Audit.SecurityEventChangeBuilder(formatProvider, visibilityMasks);
            viewBuilder = new Audit.ViewEventChangeBuilder(visibilityMasks);
            propertiesBuilder = new Audit.AuditObjectPropertiesBuilder(visibilityMasks, new Dictionary<Audit.SnapshotChangeFilterKey, Audit.AuditChangeFilter>(), visibilityMasks);
        }

        public AuditChange Create(Event x)
        {
            var change = new AuditChange
            {
                WhenChanged = x.Time,
                WhereChanged = x.SiteUrl,
                Who = x.UserLogin,
                Workstation = x.UserHostAddress,
                Mac = x.MacAddress,
            };
            x.AcceptVisitor(new Audit.AuditChangeHelper(change), auditBuilder);
            return change;
        }

        public AuditChange Create(SecurityEvent x)
        {
            var change = CreateFrom(x);
            x.AcceptVisitor(new Audit.AuditChangeHelper(change), securityBuilder);
            return change;
        }

        public AuditChange Create(ViewEvent x)
        {
            var change = CreateFrom(x);
            x.AcceptVisitor(new Audit.AuditChangeHelper(change), viewBuilder);
            return change;
        }

        public AuditChange Create(SnapshotChange x)
        {
            var change = new AuditChange
            {
                ChangeType = Convert(x.ChangeType),
                ObjectType = x.ObjectType.ToString(),
                ObjectPath = x.ObjectPath,
                ObjectUrl = x.Url,
                WhenChanged = x.WhenChanged,
                WhereChanged = x.WhereChanged,
            };
            foreach (var property in propertiesBuilder.GetProperties(x))
            {
                change.ObjectProperties.Add(property);
            }
            foreach (var detail in x.Details)
            {
                var single = detail as SingleChangeDetail;
                if (single != null)
                {
                    change.ChangeDetails.Add(new AuditChangeDetail { DisplayName = single.DisplayName, Name = single.Name, OldValue = single.Value.OldValue, NewValue = single.Value.NewValue });
                    continue;
                }
                var multi = detail as MultiChangeDetail;
                if (multi != null)
                {
                    change.ChangeDetails.Add(new AuditChangeDetail { DisplayName = multi.DisplayName, Name = multi.Name, OldValue = string.Join("; ", multi.Removed), NewValue = string.Join("; ", multi.Added), IsMultipleValue = true });
                }
            }
            return change;
        }

        private static AuditChange CreateFrom(SharePointAuditEvent x)
        {
            return new AuditChange
            {
                WhenChanged = x.Time,
                WhereChanged = x.SiteUrl,
                Who = x.User != null ? x.User.LoginName : null,
            };
        }

        private static AuditChangeType Convert(ChangeType x)
        {
            switch (x)
            {
                case ChangeType.Added:
                    return AuditChangeType.Added;
                case ChangeType.Removed:
                    return AuditChangeType.Removed;
                default:
                    return AuditChangeType.Modified;
            }
        }
    }
}

using System;

namespace Ellavan.Spa.Core.Configurations.Interfaces
{
    public enum SharePointObjectType
    {
        Farm,
        WebApplication,
        SiteCollection,
        All
    }

    [Flags]
    public enum SharePointAuditTypes
    {
        Errors = 0x1,
        Security = 0x2,
        Content = 0x4,
        All = Errors | Security | Content
    }

    public enum DeploymentMethod
    {
        Farm,
        CopyToTarget,
        RdpSession
    }
}

using System;

namespace Ellavan.Spa.Common.Core.Configurations.Interfaces
{
    [Flags]
    public enum EmailReportType
    {
        UnknownType = 0,
        CanceledAccessRules = 0x1,
        DailyAuditingError = 0x2,
        None = UnknownType,
        Summary = 0x4,
        Attachment = 0x8
    }
}

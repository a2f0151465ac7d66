namespace Ellavan.ADA.Common.Audit
{
    public class AuditPolicyResult { }
    public class AuditLogonEventsData { }
    public class DomainControllerAuditData { }
    public class DomainControllerData { }
    public class AuditSecurityEventLogResult { }
    public class AuditOblectLevelSettings { }
    public interface IAuditDataFormatter { }
    public enum PolicySettingValues { No, NotDefined }
    public class AuditPolicyTuner { }
    public class AuditLogonEventsTuner { }
}
namespace Ellavan.ADA.Common
{
    public class Policy { }
    public interface IDisplayNameProvider { }
    public interface ILabelProvider { }
    public class EllaVanError { }
    public enum OperationStatus { Error }
}
namespace Ellavan.ADA.Common.Configurations { public class ServerCatalog { } }
namespace Ellavan.ADA.Common.Exchange2010.AALChecker { public class AALParamConfig { } }
namespace Ellavan.ADA.Common.Resources { public static class ResShell { } }
namespace Ellavan.Auditing.Services.EllavanLogging { public class ServiceRecordShell { } }
namespace Ellavan.Auditing.Services { public class ServicesShell { } }

using Castle.MicroKernel.Registration;
using Castle.MicroKernel.SubSystems.Configuration;
using Castle.Windsor;
using Ellavan.ALE.Services.API.Examining;
using Ellavan.ALE.Services.API.IISLogging;
using Ellavan.ALE.Services.API.Queries.Common;

namespace Ellavan.ALE.Examiners.IISLogging
{
    /// <summary>
    /// Registers the two IIS log filters as examiners and the log reader that the typed items
    /// reader factory hands out for IIS log records.
    /// </summary>
    public class IISLoggingInstallers : IWindsorInstaller
    {
        public void Install(IWindsorContainer container, IConfigurationStore store)
        {
            container.Register(
                Component.For<IExaminer>().Named("IIS device logons examiner").ImplementedBy<DeviceLogFilter>(),
                Component.For<IExaminer>().Named("IIS browser logons examiner").ImplementedBy<UserAgentLogFilter>(),
                Component.For<IItemsReader<IISLogRecordData>>().Named("IISLogReader").ImplementedBy<IISLogReader>().LifeStyle.Transient);
        }
    }
}

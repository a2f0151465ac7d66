/*
 * Maps the application's UI services, view models and helpers to their implementations in a Castle
 * Windsor container. Windsor calls Install when this installer is passed to container.Install.
 * Resolving an interface such as IShell or IUserInteraction then yields the registered class, and
 * Windsor fills constructor dependencies from the other registered components.
 */
using System;
using Castle.MicroKernel.Registration;
using Castle.Windsor;
using Ellavan.ALE.Infrastructure.API.Application;
using Ellavan.ALE.Infrastructure.API.Services;
using Ellavan.ALE.Services.API;
using Ellavan.ALE.ViewModels.Common;
using Ellavan.ALE.Views;

namespace Ellavan.ALE
{
	/// <summary>
	/// Install it only once per container: Windsor rejects a second component under an already used
	/// name, and all names here are fixed except the GUID one.
	/// </summary>
	public class UIInstallers : IWindsorInstaller
	{
		public void Install(IWindsorContainer container, Castle.MicroKernel.SubSystems.Configuration.IConfigurationStore store)
		{
			// Components default to Windsor's singleton lifestyle, so each is created once and
			// shared; only ITimer is transient, giving every resolve a new Timer. The names are
			// the keys for lookup by name and need not match the service, e.g. IReportGenerator is
			// keyed "ProgressViewModel". Classes such as SettingsViewModel are registered as their
			// own service, so callers resolve them by concrete type.
			container.Register(
				Component.For<IShell>().Named("IShell").ImplementedBy<MainView>(),
				Component.For<IReportGenerator>().Named("ProgressViewModel").ImplementedBy<MainViewModel>(),
				Component.For<IShellContext>().Named("IShellContext").ImplementedBy<ShellViewModel>(),
				Component.For<IStateHolder>().Named("IStateHolder").ImplementedBy<ExaminingViewModel3>(),
				Component.For<IProgressIndicator>().Named("IProgressIndicator").ImplementedBy<ProgressIndicator>(),
				Component.For<ILicenseViewModel>().Named("LicenseAgreementViewModel").ImplementedBy<LicenseViewModel>(),
				Component.For<ExaminerViewModel>().Named("ExaminerViewModel").ImplementedBy<ExaminerViewModel>(),
				Component.For<AccountSelector>().Named("AccountSelector").ImplementedBy<AccountSelector>(),
				Component.For<IUserInputViewModel>().Named("IUserInputViewModel").ImplementedBy<ExaminingViewModel>(),
				Component.For<LockoutExaminationViewModel>().Named("LockoutExaminationViewModel").ImplementedBy<LockoutExaminationViewModel>(),
				Component.For<ExaminingViewModel2>().Named("ExaminingViewModel2").ImplementedBy<ExaminingViewModel2>(),
				Component.For<SettingsViewModel>().Named("SettingsViewModel").ImplementedBy<SettingsViewModel>(),
				Component.For<IAccountState>().Named(Guid.NewGuid().ToString()).ImplementedBy<StubLicenseProvider>(),
				Component.For<IUserInteraction>().Named("IUserInteraction").ImplementedBy<WpfUserInteraction>(),
				Component.For<ApplicationRunner>().Named("ApplicationArguments").ImplementedBy<ApplicationRunner>(),
				Component.For<ICommandLineParser>().Named("CommandLineParser").ImplementedBy<CommandLineParser>(),
				Component.For<ITimer>().Named("ITimer").ImplementedBy<Timer>().LifeStyle.Transient,
				Component.For<INotificationState>().Named("MessageTextProcessorViewModel").ImplementedBy<UpdateNotificationViewModel>(),
				Component.For<IVersionProvider>().Named("IExaminationEngine").ImplementedBy<UpdateVersionChecker>(),
				Component.For<BannerViewModel>().Named("BannerViewModel").ImplementedBy<BannerViewModel>());
		}
	}
}

// 001 names the host configuration types (HostItemKey, IHostConfigurationManager) that 094 holds, as 080 does.
global using Ellavan.Vma.Common.Configurations.Host;
global using MutexLockPolicy = Ellavan.Vma.Common.MutexLockPolicy;
global using RepositoryConfiguration = Ellavan.Vma.Common.Configurations.RepositoryConfiguration;

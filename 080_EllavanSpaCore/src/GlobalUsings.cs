// The host configuration classes this part shares with the VMware auditor (094).
global using Ellavan.Vma.Common.Configurations.Host;
global using MutexLockPolicy = Ellavan.Vma.Common.MutexLockPolicy;
global using RepositoryConfiguration = Ellavan.Vma.Common.Configurations.RepositoryConfiguration;
global using AuditArchiveConfiguration = Ellavan.Vma.Common.Configurations.AuditArchiveConfiguration;
global using AuditArchiveWriterProxy = Ellavan.Vma.ChangeProcessing.AuditArchiveWriterProxy;

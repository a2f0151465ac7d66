// 005 names the host configuration types (HostItemKey, HostConfigurationManager) that 094 holds, as 001 and 080 do.
global using Ellavan.Vma.Common.Configurations.Host;

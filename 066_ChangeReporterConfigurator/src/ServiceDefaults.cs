/*
 * Holds shared service defaults: a global mutex name built from a resource string, and a
 * ten-minute timeout.
 */
using EllaVan.CommonHelper;
using System;

internal sealed class ServiceDefaults
{
    private static readonly string mutexName = ResourceLookup.lu(-1910858662);
    public static readonly string GlobalMutexName = MutexHelper.CreateGlobalMutexName(mutexName);
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromMinutes(10);
}

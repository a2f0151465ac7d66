/*
 * Exposes one shared read-only minimum version, 3.0.
 */
using System;

internal static class ProductVersions
{
	public static readonly Version MinimumVersion = new Version(3, 0);
}

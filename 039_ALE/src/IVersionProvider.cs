/*
 * Declares a provider that returns a System.Version.
 */
using System;

internal interface IVersionProvider
{
    Version GetVersion();
}

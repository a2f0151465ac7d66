/*
 * Resolves the instance identifier for the report: the value read from the install identity
 * configuration is used, and the console instance identifier is the fallback only when that read
 * yields null or an empty string.
 */
using System;
using EllaVan.CommonHelper;
using Ellavan.PELVEVO.MSPHelper;
using MSPHelper = Ellavan.PELVEVO.MSPHelper;

internal sealed class InstallIdentityProvider
{
    private readonly InstallIdentityConfigurationReader _installIdentityConfigurationReader = new InstallIdentityConfigurationReader();

    public String GetInstanceIdentificator()
    {
        string installIdentificator = _installIdentityConfigurationReader.ReadInstallIdentificator();

        if (String.IsNullOrEmpty(installIdentificator))
        {
            return ConsoleInstanceIdAccessor.CheckInstanceIdentificator();
        }

        return installIdentificator;
    }
}

using System;
using Microsoft.Win32;
using sessioninterfaces;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class SharedMethodsTests
    {
        [Fact]
        public void EncodedManagedObjectNamesRoundTrip()
        {
            string encoded = "\"Default\" a:b/c%".ConvertNormalToEncodedManObjName();

            Assert.Equal("%22Default%22 a%3Ab%2Fc%25", encoded);
            Assert.Equal("\"Default\" a:b/c%", Shared_Methods.ConvertEncodedManObjNameToNormal(encoded));
            Assert.Equal("100%", Shared_Methods.ConvertEncodedManObjNameToNormal("100%"));
        }

        [Fact]
        public void ProviderSettingsAreReadFromTheRegistry()
        {
            string product = "SecurityTests" + Guid.NewGuid().ToString("N");
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ellavan\" + product))
            {
                key.SetValue("Path", "/opt/product");
                key.SetValue("MAXPWDAGE", 42, RegistryValueKind.DWord);
            }
            try
            {
                Assert.Equal("/opt/product", Shared_Methods.GetProviderRegistryPath(product));
                Assert.Equal(42, int.Parse(Shared_Methods.GetProviderRegistryValue(product, "MAXPWDAGE")));
                Assert.Null(Shared_Methods.GetProviderRegistryValue(product, "Missing"));
                Assert.Equal(string.Empty, Shared_Methods.GetProviderRegistryPath(product + "x"));
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Ellavan\" + product);
            }
        }

        [Fact]
        public void ProviderVariableAndTraceLevelAreReadFromTheRegistry()
        {
            Assert.Equal("SPCR", Shared_Methods.GetProviderProductCode(eSessionProvider.espSPCR));
            using (RegistryKey root = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ellavan"))
            using (RegistryKey provider = root.CreateSubKey("SPCR"))
            {
                root.SetValue("espUB", "/var/progress");
                provider.SetValue("TraceLevel", 1, RegistryValueKind.DWord);
            }
            try
            {
                Assert.Equal("/var/progress", Shared_Methods.GetProviderVariable(eSessionProvider.espUB));
                Assert.True(Shared_Methods.GetTraceLevelFromReg(eSessionProvider.espSPCR));
                using (RegistryKey provider = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ellavan\SPCR"))
                    provider.SetValue("TraceLevel", 0, RegistryValueKind.DWord);
                Assert.False(Shared_Methods.GetTraceLevelFromReg(eSessionProvider.espSPCR));
            }
            finally
            {
                using (RegistryKey root = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Ellavan"))
                {
                    root.DeleteValue("espUB", false);
                    root.DeleteSubKeyTree("SPCR", false);
                }
            }
        }
    }
}

using System;
using Ellavan.AuditCore;
using Ellavan.PEA.Library;
using PrivaLio;
using Xunit;

namespace Security.Tests.PEA
{
    /// <summary>
    /// The manager's root node and SMTP node names are hidden strings: the store holds them under
    /// their ids, 1030556013 and 1030555970.
    /// </summary>
    [Collection("AuditCore store")]
    public class ConfigurationTests : ProductFoldersTest
    {
        private const string AuditedSystem = "33049cf6-6925-d7bd-ab7e-9cf82eed22e0";

        private void StoreConfiguration()
        {
            using (IACNode root = ACNodeFactory.CreateNode("1030556013"))
            {
                IACNode settings = root.AddChild("Data collection");
                IACNode common = settings.AddChild("Account_Options");
                common.SetAttribute("Account_Name", @"CORP\collector");
                common.SetAttribute("Account_Password", "common");
                IACNode smtp = settings.AddChild("1030555970");
                smtp.SetAttribute("SMTP_Host", "mail.corp.local");
                smtp.SetAttribute("SMTP_Port", 587);
                smtp.SetAttribute("SMTP_UserFrom", "pea@corp.local");
                smtp.SetAttribute("SMTP_Authentication", true);
                smtp.SetAttribute("SMTP_SSLStatus", true);
                smtp.SetAttribute("UseSSLImplicit", false);
                smtp.SetAttribute("Account_Name", "mailer");
                smtp.SetAttribute("Account_Password", "smtp");

                IACNode managedObjects = root.AddChild("Managed Objects");
                IACNode ou = managedObjects.AddChild("mo-ou");
                ou.SetAttribute("Name", "corp.local/Staff");
                ou.SetAttribute("ManagedObject_Type", ConfigurationManager.MoOuType);
                ou.AddChild("AccountTarget").AddChild(AuditedSystem);
                IACNode account = ou.AddChild("Account_Options");
                account.SetAttribute("Use_Common_Account", false);
                account.SetAttribute("Account_Name", @"CORP\pea");
                account.SetAttribute("Account_Password", "own");
                IACNode domain = managedObjects.AddChild("mo-domain");
                domain.SetAttribute("Name", "corp.local");
                domain.SetAttribute("ManagedObject_Type", ConfigurationManager.MoDomainType);
                domain.AddChild("AccountTarget").AddChild(AuditedSystem);
                domain.AddChild("Account_Options").SetAttribute("Use_Common_Account", true);
                Server.Store(root, EnumStoreMode.esmUpdate);
            }
        }

        [Fact]
        public void ReadsTheStoredManagedObjectsAndMailSettings()
        {
            StoreConfiguration();

            ManagedObjectSettings ou = ConfigurationHelper.GetMoSettings("corp.local/staff", true);
            ManagedObjectSettings domain = ConfigurationHelper.GetMoSettings("corp.local", false);
            ISMTPSettings smtp = ConfigurationHelper.GetCommonSMTPSettings();

            Assert.Equal("mo-ou", ou.NameGuid);
            Assert.Equal(MoType.OU, ou.MoType);
            Assert.Equal("corp.local", ou.Domain);
            Assert.Equal(@"CORP\pea", ou.Credentials.Login);
            Assert.Equal("own", ou.Credentials.Password);
            Assert.Equal(MoType.Domian, domain.MoType);
            Assert.Equal(@"CORP\collector", domain.Credentials.Login);
            Assert.Null(ConfigurationHelper.GetMoSettings("corp.local", true));

            Assert.Equal("mail.corp.local", smtp.SmtpServer);
            Assert.Equal(587, smtp.SmtpPort);
            Assert.Equal("pea@corp.local", smtp.SmtpUserFrom);
            Assert.True(smtp.SmtpAuth);
            Assert.True(smtp.SmtpUseSSL);
            Assert.Equal("mailer", smtp.SmtpUserName);
            Assert.Equal("smtp", smtp.SmtpPass);
        }

        [Fact]
        public void LegacyCredentialsAreSavedReadAndRemovedByManagedObject()
        {
            Guid mo = Guid.NewGuid();
            StoreLegacyManagedObject(AuditedSystem, mo);

            ConfigurationHelper.SaveCredentialsToLegacyRoot(mo, @"CORP\svc", "pw");
            Credentials saved = ConfigurationHelper.GetCredentialsFromLegacyRoot(mo);
            Credentials other = ConfigurationHelper.GetCredentialsFromLegacyRoot(Guid.NewGuid());

            Assert.Equal(@"CORP\svc", saved.Login);
            Assert.Equal("pw", saved.Password);
            Assert.Equal(string.Empty, other.Login);

            // The legacy node's path is two hidden strings, 1030556148 and 1030556074, run as ids.
            using (IACNode legacy = ACNodeFactory.CreateNode("10305561481030556074"))
                Server.Store(legacy, EnumStoreMode.esmUpdate);
            ConfigurationHelper.RemoveLegacyMONode(mo);
            Assert.Null(Server.RetrieveByPathIfExists("10305561481030556074"));
        }
    }
}

using System;
using Ellavan.AuditCore;
using Ellavan.IUT.Library;
using PrivaLio;
using Security.Tests.PEA;
using Xunit;

namespace Security.Tests.IUT
{
    [Collection("AuditCore store")]
    public class ConfigurationTests : ProductFoldersTest
    {
        private static readonly Guid Accounts = new Guid("00000000-0000-0000-0000-000000000033");

        private static IACNode AddManagedObject(IACNode managedObjects, string id, string name, Guid type)
        {
            IACNode mo = managedObjects.AddChild(id);
            mo.SetAttribute("Name", name);
            mo.SetAttribute("ManagedObject_Type", type);
            mo.AddChild("AccountTarget").AddChild(Accounts.ToString());
            return mo;
        }

        private void StoreConfiguration()
        {
            using (IACNode audit = Server.RetrieveByPath("/Root/Audit"))
            {
                IACNode collection = audit.AddChild("Data collection");
                collection.SetAttribute("SigningAndSealing", true);
                IACNode common = collection.AddChild("Account_Options");
                common.SetAttribute("Account_Name", @"CORP\collector");
                common.SetAttribute("Account_Password", "common");
                IACNode smtp = collection.AddChild("SMTP_Settings");
                smtp.SetAttribute("SMTP_Host", "mail.corp.local");
                smtp.SetAttribute("SMTP_Port", 2525);
                smtp.SetAttribute("SMTP_UserFrom", "iut@corp.local");
                smtp.SetAttribute("SMTP_Authentication", true);
                smtp.SetAttribute("SMTP_SSLStatus", false);
                smtp.SetAttribute("SMTP_UseSSLImplicit", false);
                smtp.SetAttribute("Account_Name", "mailer");
                smtp.SetAttribute("Account_Password", "smtp");

                IACNode managedObjects = audit.AddChild("Managed Objects");
                IACNode domain = AddManagedObject(managedObjects, "mo-domain", "corp.local", ConfigurationManager.moDomainType);
                IACNode own = domain.AddChild("Account_Options");
                own.SetAttribute("Use_Common_Account", false);
                own.SetAttribute("Account_Name", @"CORP\iut");
                own.SetAttribute("Account_Password", "own");
                IACNode ou = AddManagedObject(managedObjects, "mo-ou", "corp.local/Sales", ConfigurationManager.moOuType);
                ou.AddChild("Account_Options").SetAttribute("Use_Common_Account", true);
                Server.Store(audit, EnumStoreMode.esmUpdate);
            }
        }

        [Fact]
        public void ReadsTheStoredManagedObjectsAndMailSettings()
        {
            StoreConfiguration();

            ManagedObjectSettings domain = ConfigurationHelper.GetMoSettings("CORP.local", false);
            ManagedObjectSettings ou = ConfigurationHelper.GetMoSettings("corp.local/Sales", true);
            ISMTPSettings smtp = ConfigurationHelper.GetCommonSMTPSettings();

            Assert.Equal("mo-domain", domain.NameGuid);
            Assert.Equal(MoType.Domian, domain.MoType);
            Assert.Equal("corp.local", domain.Domain);
            Assert.Equal(@"CORP\iut", domain.AccountInfo.UserName);
            Assert.Equal("own", domain.AccountInfo.Password);
            // An OU's domain is the part of its name before the first '/'; its account is the common one.
            Assert.Equal(MoType.OU, ou.MoType);
            Assert.Equal("corp.local", ou.Domain);
            Assert.Equal(@"CORP\collector", ou.AccountInfo.UserName);
            Assert.Null(ConfigurationHelper.GetMoSettings("corp.local/Sales", false));

            Assert.Equal("mail.corp.local", smtp.SmtpServer);
            Assert.Equal(2525, smtp.SmtpPort);
            Assert.Equal("iut@corp.local", smtp.SmtpUserFrom);
            Assert.True(smtp.SmtpAuth);
            Assert.Equal("mailer", smtp.SmtpUserName);
            Assert.Equal("smtp", smtp.SmtpPass);
            Assert.True(ConfigurationHelper.IsSigningAndSealing());
        }

        [Fact]
        public void WithoutAnSmtpHostThereAreNoMailSettings()
        {
            using (IACNode audit = Server.RetrieveByPath("/Root/Audit"))
            {
                audit.AddChild("Data collection").AddChild("SMTP_Settings").SetAttribute("SMTP_Port", 25);
                Server.Store(audit, EnumStoreMode.esmUpdate);
            }

            Assert.Null(ConfigurationHelper.GetCommonSMTPSettings());
            Assert.False(ConfigurationHelper.IsSigningAndSealing());
        }
    }
}

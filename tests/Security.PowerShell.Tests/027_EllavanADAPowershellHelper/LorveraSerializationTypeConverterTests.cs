using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Text;
using Ellavan.ADA.Powershell.Helper;
using Xunit;

namespace Security.Tests.EllavanADAPowershellHelper
{
    public class LorveraSerializationTypeConverterTests
    {
        static PSObject WithAsr(object value, object asr)
        {
            var psObject = new PSObject(value);
            psObject.Properties.Add(new PSNoteProperty("ASR", asr));
            return psObject;
        }

        // The block keys are hidden strings: they stand as their ids in the entry the test makes.
        [Fact]
        public void AalEntryComesBackAsItsEventXml()
        {
            byte[] entry = Encoding.UTF8.GetBytes(
                "-1299022805\r\nCaller: corp/admin\r\nCmdlet: Set-Mailbox\r\nSucceeded: False\r\n\r\n" +
                "-1299022752\r\nIdentity: corp/user1\r\nProhibitSendQuota: 2GB\r\n");

            var xml = (string)new LorveraSerializationTypeConverter().ConvertFrom(WithAsr("user1.aal", entry), typeof(string), null, true);

            Assert.Contains("Caller=\"corp/admin\"", xml);
            Assert.Contains("Cmdlet=\"Set-Mailbox\"", xml);
            Assert.Contains("Succeeded=\"False\"", xml);
            Assert.Contains("ObjectModified=\"user1.aal\"", xml);
            Assert.Contains("<Parameter Name=\"ProhibitSendQuota\" Value=\"2GB\" />", xml);
            // The declaration marker is an id too, so the declaration stays.
            Assert.StartsWith("<?xml", xml);
        }

        [Fact]
        public void OtherObjectIsRebuiltFromTheSendingSidesBytes()
        {
            var sent = new Dictionary<string, int> { { "a", 1 }, { "b", 2 } };
            var bytes = LorveraSerializationTypeConverter.GetSerializationData(new PSObject(sent));

            var received = (Dictionary<string, int>)new LorveraSerializationTypeConverter().ConvertTo(WithAsr("Dictionary", bytes), typeof(object), null, true);

            Assert.Equal(sent, received);
        }

        [Fact]
        public void ValueWithoutAsrBytesIsRefused()
        {
            var converter = new LorveraSerializationTypeConverter();
            Assert.Throws<NotSupportedException>(() => converter.ConvertFrom("plain.aal", typeof(string), null, true));
            Assert.Throws<NotSupportedException>(() => converter.ConvertFrom(new PSObject("x.aal"), typeof(string), null, true));
            Assert.Throws<NotSupportedException>(() => converter.ConvertFrom(WithAsr("x.aal", "not bytes"), typeof(string), null, true));
        }
    }
}

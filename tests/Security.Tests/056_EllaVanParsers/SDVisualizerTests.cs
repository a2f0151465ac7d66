using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.AccessControl;
using System.Security.Principal;
using EllaVan.Parsers;
using Xunit;

namespace Security.Tests.EllaVanParsers
{
    public class SDVisualizerTests
    {
        // Names by well-known SID, so the text does not depend on an account database.
        private class Names : IIdentityTranslator
        {
            public string Sid2Name(SecurityIdentifier sid)
            {
                if (sid.IsWellKnown(WellKnownSidType.WorldSid)) return "Everyone";
                if (sid.IsWellKnown(WellKnownSidType.BuiltinUsersSid)) return "Users";
                if (sid.IsWellKnown(WellKnownSidType.BuiltinAdministratorsSid)) return "Administrators";
                if (sid.IsWellKnown(WellKnownSidType.LocalSystemSid)) return "SYSTEM";
                return sid.Value;
            }
        }

        private static readonly DefaultStringsFromResources Strings = new DefaultStringsFromResources(typeof(RegistryRights));

        private static SDVisualizer Sd(string sddl) => new SDVisualizer(new Names(), new RawSecurityDescriptor(sddl));

        [Fact]
        public void DifferenceListsGainedAndLostRightsInheritanceAndOwner()
        {
            var before = Sd("O:BAG:SYD:(A;;0x1;;;WD)(A;CI;0x1;;;BU)");
            var after = Sd("O:SYG:SYD:PAI(A;;0x3;;;WD)(D;;0x2;;;BU)");

            string gained = (after - before).ToString(Strings);
            string lost = (before - after).ToString(Strings);

            Assert.Equal(
                "Permissions:\nInheritable permissions of the parent do not propagate to this object\n" +
                "Everyone\nAccessAllowed: SetValue\nApplies to: This key only\n" +
                "Users\nAccessDenied: SetValue\nApplies to: This key only\n" +
                "Owner: SYSTEM", gained);
            Assert.Equal(
                "Permissions:\nUsers\nAccessAllowed: QueryValues\nApplies to: This key and subkeys\n" +
                "Owner: Administrators", lost);
        }

        [Fact]
        public void EqualDescriptorsGiveNoText()
        {
            const string sddl = "O:BAD:(A;CI;0x20019;;;BU)S:(AU;FA;0x2;;;WD)";
            Assert.Equal(string.Empty, (Sd(sddl) - Sd(sddl)).ToString(Strings));
        }

        [Fact]
        public void AuditEntriesAreKeptApartBySuccessAndFailure()
        {
            var before = Sd("O:BAD:S:(AU;SA;0x2;;;WD)");
            var after = Sd("O:BAD:S:(AU;SA;0x2;;;WD)(AU;FA;0x2;;;WD)");

            Assert.Equal("Auditing:\nEveryone\nFailure: SetValue\nApplies to: This key only",
                (after - before).ToString(Strings, AccessControlSections.Audit));
        }

        [Fact]
        public void SerializableSidRoundTripsThroughSerialization()
        {
            Type type = typeof(SDVisualizer).Assembly.GetType("EllaVan.Parsers.SerializableSID");
            MethodInfo[] casts = type.GetMethods(BindingFlags.Public | BindingFlags.Static).Where(m => m.Name == "op_Implicit").ToArray();
            MethodInfo fromSid = casts.Single(m => m.ReturnType == type);
            MethodInfo toSid = casts.Single(m => m.ReturnType == typeof(SecurityIdentifier));
            var sid = new SecurityIdentifier("S-1-5-21-1004336348-1177238915-682003330-512");

            object wrapped = fromSid.Invoke(null, new object[] { sid });
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, wrapped);
            stream.Position = 0;
            object copy = new BinaryFormatter().Deserialize(stream);

            Assert.Equal(sid, (SecurityIdentifier)toSid.Invoke(null, new[] { copy }));
            Assert.True(copy.Equals(wrapped));
            Assert.Equal(wrapped.GetHashCode(), copy.GetHashCode());
            Assert.False(copy.Equals(fromSid.Invoke(null, new object[] { new SecurityIdentifier("S-1-5-18") })));
        }
    }
}

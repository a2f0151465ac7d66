using System;
using System.IO;
using PrivaLio.TamperProof;
using Xunit;

namespace Security.Tests.PrivaLioTests
{
    public class TamperProofTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pl-sign-" + Guid.NewGuid().ToString("N"));

        public TamperProofTests() => Directory.CreateDirectory(dir);

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void SignedFileVerifiesAndAChangedOneDoesNot()
        {
            string file = Path.Combine(dir, "report.txt");
            File.WriteAllText(file, "user1;2024-01-02\r\nuser2;2024-02-03\r\n");
            var signature = new TamperProofSignature();

            Assert.True(signature.SignFile(file, SignaturePlace.Bottom));
            Assert.StartsWith(TamperProofSignature.SignaturePrefix, File.ReadAllLines(file)[File.ReadAllLines(file).Length - 1]);
            Assert.True(signature.CheckFileSignature(file, SignaturePlace.Bottom));

            File.WriteAllText(file, File.ReadAllText(file).Replace("user2", "user3"));
            Assert.False(signature.CheckFileSignature(file, SignaturePlace.Bottom));
        }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SCMLib.SSLCertification
{
    /// <summary>
    /// Information about generating public and private SSL certificates.
    /// </summary>
    public class CertGenerationInfo
    {
        /// <summary>
        /// The constructor copies the caller's collection, so later changes to it do not reach the
        /// certificate.
        /// </summary>
        private List<X509Extension> extensions;
        private string issuedBy;
        private readonly DateTime notBefore;
        private readonly DateTime notAfter;
        private readonly Oid signatureAlgorithm;

        /// <summary>
        /// The extensions argument must not be null, since the List constructor rejects it.
        /// </summary>
        public CertGenerationInfo(string issuedBy, DateTime notBefore, DateTime notAfter, Oid signatureAlgorithm, ICollection<X509Extension> extensions)
        {
            this.issuedBy = issuedBy;
            this.notBefore = notBefore;
            this.notAfter = notAfter;
            this.signatureAlgorithm = signatureAlgorithm;

            this.extensions = new List<X509Extension>(extensions);
        }

        /// <summary>
        /// The DN of the entity who issued the certificate.
        /// </summary>
        /// <value>The issuedBy.</value>
        public X500DistinguishedName IssuedBy
        {
            // Built anew on each read, so every caller gets its own name object.
            get { return MakeDistinguishedName(this.issuedBy); }
        }

        public DateTime NotBefore
        {
            get { return this.notBefore; }
        }

        public DateTime NotAfter
        {
            get { return this.notAfter; }
        }

        public Oid SignatureAlgorithm
        {
            get { return this.signatureAlgorithm; }
        }

        /// <summary>
        /// Extensions which will be applied to the certificate.
        /// </summary>
        /// <value>The extensions.</value>
        public X509Extension[] Extensions
        {
            // Returns a fresh array each time; callers cannot change the stored list through it.
            get { return this.extensions.AsReadOnly().ToArray(); }
        }

        /// <summary>
        /// Extracts a DistinguishedName from the subject.
        /// </summary>
        /// <param name="subjectName">Subject name.</param>
        public static X500DistinguishedName MakeDistinguishedName(string subjectName)
        {
            return new X500DistinguishedName(string.Format(CultureInfo.InvariantCulture, "CN={0}", subjectName), X500DistinguishedNameFlags.None);
        }
    }
}

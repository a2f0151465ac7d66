using SCMLib.ConfServer.TreeTranslator;

namespace SCMLib.ConfServer
{
    /// <summary>
    /// Certificate globl settings
    /// </summary>
    public class CustomCertificateType
    {
        string m_thumbprint;
        /// <summary>
        /// A freshly constructed instance names the "My" store, while the thumbprint starts null.
        /// </summary>
        string m_storeName = "My";

        /// <summary>
        /// Provides new instance of the class.
        /// </summary>
        public CustomCertificateType()
        {
        }

        /// <summary>
        /// Gets or sets certificate thumbprint.
        /// </summary>
        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public string Thumbprint
        {
            get { return m_thumbprint; }
            set { m_thumbprint = value; }
        }

        /// <summary>
        /// Gets or sets store name.
        /// </summary>
        [TranslateMember(MissingRead = TranslateMember.OnMissingRead.Preserve)]
        public string StoreName
        {
            get { return m_storeName; }
            set { m_storeName = value; }
        }


        /// <summary>
        /// returns true if cerificate settings is valid
        /// </summary>
        public bool Setted
        {
            // Only the thumbprint is checked: a non-empty value counts as set even if it is
            // whitespace, and StoreName is never validated.
            get { return !string.IsNullOrEmpty(Thumbprint); }
        }
    }
}

namespace sessioninterfaces
{
    public enum EllaVanEncryptionAlgorithmTypes
    {
        /// <summary>
        /// The numbers are stored identifiers, so keep them fixed.
        /// </summary>
        Base64 = 1,
        Rijndael = 2,
        TripleDES = 3,
    }
}

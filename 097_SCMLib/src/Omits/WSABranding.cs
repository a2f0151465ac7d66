namespace SCMLib
{
    /// <summary>
    /// The maker's name the omit-list errors open with.
    /// </summary>
    internal static class WSABranding
    {
        internal const string Corporation = "Ellavan";
    }
}

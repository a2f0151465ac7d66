namespace PrivaLio
{
    /// <summary>
    /// Which security the ADChangeSecure helpers resolve: the directory's (AD) or a domain's.
    /// </summary>
    public enum ChangeSecurityFor
    {
        ADSecurity,
        DSecurity
    }
}

namespace sessioninterfaces
{
    public enum ELMSubProducts
    {
        /// <summary>
        /// The explicit value is used as the stored code, so it must not be renumbered.
        /// </summary>
        spNLR = 71,
    }
}

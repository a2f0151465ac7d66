namespace PrivaLio
{
    /// <summary>
    /// Gives back the names the designer and mapping code pass in.
    /// </summary>
    internal static class R
    {
        internal static string S(string name)
        {
            return name;
        }
    }
}

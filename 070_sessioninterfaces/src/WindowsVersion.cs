namespace sessioninterfaces
{
    /// <summary>
    /// The implicit values follow declaration order, so insert nothing in the middle.
    /// </summary>
    public enum WindowsVersion
    {
        Server2000orLess,
        XP,
        Server2003,
        Vista,
        Server2008,
        W7,
        Server2008r2,
        ServerHigherThen2008r2,
        WorkstationHigherThenW7,
        Unknown
    }
}

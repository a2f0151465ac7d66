namespace SCMLib.ConfServer.TreeTranslator
{
    /// <summary>
    /// How a translated object is written to the configuration tree: into an existing node, a new one, or either.
    /// </summary>
    public enum WriteMode
    {
        OverwriteExisting,
        RequireExisting,
        RequireNew,
        UseExisting
    }
}

namespace sessioninterfaces
{ 
    /// <summary>
    /// Names the folder kinds a product keeps on disk.
    /// </summary>
    public enum EllaVanFolders
    {
        OmitLists,
        Rules,
        Data,
        Provider
    }
}

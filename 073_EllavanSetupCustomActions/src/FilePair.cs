namespace Ellavan.Setup.CustomActions
{
    /// <summary>
    /// One listed file: where it is copied from and where to.
    /// </summary>
    class FilePair
    {
        public string SourceFile { get; set; }
        public string DestFile { get; set; }
    }
}

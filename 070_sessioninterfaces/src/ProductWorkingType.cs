namespace sessioninterfaces
{
    /// <summary>
    /// Chooses between viewing data, collecting it, or importing it from a database.
    /// </summary>
    public enum ProductWorkingType
    {
        Viewer,
        DataCollecting,
        DBImporting
    }
}

namespace EllaVan.CommonHelper.Tracing
{
    /// <summary>
    /// Plan ids of the products that set up their tracing here.
    /// </summary>
    internal static class Plan
    {
        public const string PELVEVO_GUID = "6C1F0E2B-3D4A-4E57-9B8C-2A7D5E9F1B30";
    }
}

namespace EllaVan.CommonReports
{
    internal static class ProductInfo
    {
        private const string ProductName = "Ellavan Auditor";

        public static string GetProductName()
        {
            return ProductName;
        }

        public static string GetRegistryCorruptedMessage()
        {
            return string.Format("The {0} registry settings are corrupted: the reports folder path is missing. Repair the installation.", ProductName);
        }
    }
}

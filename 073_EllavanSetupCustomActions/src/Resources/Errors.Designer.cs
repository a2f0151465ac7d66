namespace Ellavan.Setup.CustomActions.Resources
{
    /// <summary>
    /// Strongly typed access to the error texts in Errors.resx.
    /// </summary>
    internal class Errors
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Ellavan.Setup.CustomActions.Resources.Errors", typeof(Errors).Assembly);
                }
                return resourceMan;
            }
        }

        internal static string MAINTENANCE_EXPIRED
        {
            get { return ResourceManager.GetString("MAINTENANCE_EXPIRED"); }
        }
    }
}

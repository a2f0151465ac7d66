using System.Resources;

namespace Ellavan.Common
{
    /// <summary>
    /// Reads the texts of Strings.resx.
    /// </summary>
    internal static class Strings
    {
        private static readonly ResourceManager resourceManager = new ResourceManager("Ellavan.Common.Strings", typeof(Strings).Assembly);

        internal static string Get(string name)
        {
            return resourceManager.GetString(name);
        }
    }
}

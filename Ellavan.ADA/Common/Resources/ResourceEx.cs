namespace Ellavan.ADA.Common.Resources
{
    /// <summary>The framework's shared texts; their table was not shipped, so each comes back as its own name.</summary>
    public static class ResourceEx
    {
        public static string MessageBoxCaption
        {
            get { return "MessageBoxCaption"; }
        }
    }
}

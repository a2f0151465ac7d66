namespace Ellavan.Spa.Common.Core.Logging
{
    /// <summary>
    /// Category numbers of the host service's health-log entries.
    /// </summary>
    public static class EventCategories
    {
        public const int Service = 1;
        public const int Email = 7;
        public const int Maintenance = 8;
    }
}

using System;

namespace Ellavan.UAVR.ConfigurationModel
{
    /// <summary>
    /// The session archive path of the configuration is missing.
    /// </summary>
    [Serializable]
    public class ArchivePathArgumentException : ArgumentException
    {
        public ArchivePathArgumentException(string message) : base(message)
        {
        }
    }
}

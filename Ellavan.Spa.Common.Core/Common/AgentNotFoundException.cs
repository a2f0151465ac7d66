using System;
using System.Runtime.Serialization;

namespace Ellavan.Spa.Common.Core
{
    /// <summary>
    /// No SharePoint agent answers at the farm's Central Administration.
    /// </summary>
    [Serializable]
    public class AgentNotFoundException : Exception
    {
        public AgentNotFoundException()
            : base("The SharePoint agent was not found.")
        {
        }

        public AgentNotFoundException(string message)
            : base(message)
        {
        }

        protected AgentNotFoundException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }

    /// <summary>
    /// A file's path, taken under a lock and used after it.
    /// </summary>
    public class FilePath<T>
    {
        public FilePath(T databaseFileName)
        {
            DatabaseFileName = databaseFileName;
        }

        public T DatabaseFileName { get; private set; }
    }
}

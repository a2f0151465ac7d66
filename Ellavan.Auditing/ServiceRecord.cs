namespace Ellavan.Auditing.Services.EllavanLogging
{
    /// <summary>An entry for the service's log: where from and what.</summary>
    public class ServiceRecord
    {
        public ServiceRecord(string source, string message)
        {
            Source = source;
            Message = message;
        }

        public string Source { get; private set; }

        public string Message { get; private set; }
    }
}

namespace SCMLib.ServiceManagement
{
    /// <summary>
    /// A service's configuration as QueryServiceConfig gives it and ChangeServiceConfig takes it.
    /// </summary>
    public class ServiceParameters2
    {
        public ServiceController.ServiceType ServiceType { get; set; }
        public ServiceController.StartType StartType { get; set; }
        public ServiceController.ErrorControl ErrorControl { get; set; }
        public string BinaryPath { get; set; }
        public string LoadOrderGroup { get; set; }
        public string Dependencies { get; set; }
        public string ServiceStartName { get; set; }
        public string DisplayName { get; set; }
    }
}

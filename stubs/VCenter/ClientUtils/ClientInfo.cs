// Stands in for the connection state of the vSphere SDK sample helper "ClientUtils". The
// arguments are "--name value" pairs: --url (the service's /sdk address, the setting that
// points the collector at a vCenter), --username and --password.
using System;
using System.Collections.Generic;

namespace ClientUtils
{
    public class ClientInfo
    {
        private readonly Dictionary<string, string> options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public ClientInfo(string serviceDefinitionFile, string[] args)
        {
            ServiceDefinitionFile = serviceDefinitionFile;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                options[args[i].TrimStart('-')] = args[i + 1];
            }
            SvcUtil = new ServiceUtil(this);
        }

        public string ServiceDefinitionFile { get; private set; }

        public ServiceUtil SvcUtil { get; private set; }

        public ServiceConnection Connection { get; private set; }

        public string GetOption(string name)
        {
            string value;
            return options.TryGetValue(name, out value) ? value : null;
        }

        public void InitConnection()
        {
            Connection = new ServiceConnection(this);
        }
    }
}

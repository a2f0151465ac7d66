/*
 * Stores a computer's host name and address list along with settable platform, role and OS
 * version. The address list always holds at least one entry. IPAddress.None serves as a
 * placeholder that is dropped once a real address is present, both at construction and in
 * AddAddress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace Ellavan.ALE.DomainModel.Network.Configurations
{
    public class CommonConfiguration : IConfiguration
    {
        private IReadOnlyCollection<IPAddress> _addresses;
        private readonly string _hostName;

        public CommonConfiguration(string hostName, IEnumerable<IPAddress> addresses)
        {
            var all = addresses.ToList();
            if (!all.Any())
            {
                all.Add(IPAddress.None);
            }
            else if (all.Count > 1 && all.Contains(IPAddress.None))
            {
                all.Remove(IPAddress.None);
            }
            SetAddresses(all);
            _hostName = hostName;
            OSVersion = string.Empty;
        }

        public IReadOnlyCollection<IPAddress> Addresses => _addresses;

        private void SetAddresses(IReadOnlyCollection<IPAddress> addresses)
        {
            _addresses = addresses;
        }

        public string HostName => _hostName;

        public PlatformName Platform { get; set; }

        public ComputerRole Role { get; set; }

        public string OSVersion { get; set; } 

        public void AddRole(ComputerRole role)
        {
            // Role is combined as flags, so added roles accumulate.
            Role |= role;
        }

        public void AddAddress(IPAddress address)
        {
            if (!Addresses.Contains(address))
            {
                // Builds a new list instead of changing the stored one, so a collection read
                // earlier from Addresses keeps its old contents.
                var current = Addresses.ToList(); 
                if (current.Contains(IPAddress.None))
                {
                    current.Remove(IPAddress.None);
                }
                current.Add(address);
                SetAddresses(current);
            }
        }

        public override string ToString() => this.GetComputerDescription();
    }
}

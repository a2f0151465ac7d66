/*
 * A KeyNotFoundException that also carries a name, so existing KeyNotFoundException handlers still
 * catch it.
 */
using System.Collections.Generic;

namespace Ellavan.Spa.Common
{
    public class ManagedObjectNotFoundException : System.Collections.Generic.KeyNotFoundException
    {
        private string _ManagedObjectName;
        public string ManagedObjectName { get { return _ManagedObjectName; } }

        /// <summary>
        /// The message goes to the base class; the name is exposed only through ManagedObjectName.
        /// </summary>
        public ManagedObjectNotFoundException(string ManagedObjectName, string message) : base(message)
        {
            _ManagedObjectName = ManagedObjectName;
        }
    }
}

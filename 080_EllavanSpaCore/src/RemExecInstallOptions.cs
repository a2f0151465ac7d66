/*
 * Adds the package value, which must be non-empty and which Install places last in the command
 * line, Base64-encoded when B64StringFormat is set.
 */
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using Common.Logging;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core
{
    public class RemExecInstallOptions : RemExecOptions
    {
        string package;

        public string Package
        {
            get { return package; }
            set { package = value; }
        }
    }
}

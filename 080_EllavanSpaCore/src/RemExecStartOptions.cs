/*
 * Adds the program value, which the start-options validator requires to be non-empty before the
 * shared checks run.
 */
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using Common.Logging;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core
{
    public class RemExecStartOptions : RemExecOptions
    {
        string program;

        public string Program
        {
            get { return program; }
            set { program = value; }
        }
    }

}

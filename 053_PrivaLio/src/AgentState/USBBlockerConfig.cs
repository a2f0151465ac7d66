/*
 * Pairs a license section and a configuration section, reusing USBBlockerState's nested types,
 * with a path template whose {0} placeholder takes a directory.
 */
using System.Xml.Serialization;

namespace PrivaLio.AgentState
{
    public class USBBlockerConfig
    {
        public static readonly string pathTemplate = @"{0}\EllaVan\Endpoint Protector\globalcfg_ntwx_ub.xml";

        public USBBlockerState.license License = new USBBlockerState.license();

        public USBBlockerState.configuration Configuration = new USBBlockerState.configuration();

        public USBBlockerConfig()
        { }

    }
}

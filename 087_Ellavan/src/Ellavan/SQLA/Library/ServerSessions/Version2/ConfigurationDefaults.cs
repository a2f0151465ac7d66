namespace Ellavan.SQLA.Library.ServerSessions.Version2
{
    // The parameterless constructors the settings' Default instances (and the XML serializer of a
    // session) are built with; none of them reads a configuration node.

    public partial class ClassificationPatchSettings
    {
        private ClassificationPatchSettings()
        {
        }
    }

    public partial class ConnectionConfiguration
    {
        private ConnectionConfiguration()
        {
        }
    }

    public partial class DataClassificationConfig
    {
        private DataClassificationConfig()
        {
        }
    }

    public partial class DcReceiverSettings
    {
        private DcReceiverSettings()
        {
        }
    }

    public partial class RestApiDcReceiverSettings
    {
        private RestApiDcReceiverSettings()
        {
        }
    }

    public partial class NewTypesToFirstOmit
    {
        public NewTypesToFirstOmit()
        {
        }
    }
}

namespace SQLCRLib.ServerSessions.Version1
{
    public partial class NewTypesToFirstOmit
    {
        public NewTypesToFirstOmit()
        {
        }
    }
}

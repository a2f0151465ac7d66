using System;
using System.Xml.Serialization;

namespace SCMLib.ConfigVersion
{
    /// <summary>
    /// The XML serializers of the versions of a stored configuration: the current one, the legacy one
    /// and any by its type.
    /// </summary>
    public interface IDataSerializerProvider
    {
        XmlSerializer GetSerializerByType(Type type);
        XmlSerializer LegacySerializer { get; }
        XmlSerializer CurrentSerializer { get; }
    }
}

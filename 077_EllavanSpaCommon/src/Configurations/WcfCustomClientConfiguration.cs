using System.Collections.Generic;
using System.Xml.Serialization;

namespace Ellavan.Spa.Common.Configurations
{
    /// <summary>
    /// The client part of a configuration file's system.serviceModel section, as the Spa service hands
    /// it to the SharePoint agent (its event receiver configuration file): the client endpoints and the
    /// endpoint behaviors they name.
    /// </summary>
    [XmlRoot("configuration")]
    public class WcfCustomClientConfiguration
    {
        [XmlElement("system.serviceModel")]
        public ServiceModelElement ServiceModel { get; set; }
    }

    public class ServiceModelElement
    {
        [XmlElement("client")]
        public ClientElement Client { get; set; }

        [XmlElement("behaviors")]
        public BehaviorsElement Behaviors { get; set; }
    }

    public class ClientElement
    {
        [XmlElement("endpoint")]
        public List<ClientEndpointElement> Endpoints { get; set; }
    }

    public class ClientEndpointElement
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("address")]
        public string Address { get; set; }

        [XmlAttribute("binding")]
        public string Binding { get; set; }

        [XmlAttribute("bindingConfiguration")]
        public string BindingConfiguration { get; set; }

        [XmlAttribute("behaviorConfiguration")]
        public string BehaviorConfiguration { get; set; }

        [XmlAttribute("contract")]
        public string Contract { get; set; }
    }

    public class BehaviorsElement
    {
        [XmlArray("endpointBehaviors")]
        [XmlArrayItem("behavior")]
        public List<EndpointBehaviorElement> EndpointBehaviors { get; set; }
    }

    public class EndpointBehaviorElement
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlElement("callbackDebug")]
        public CallbackDebugElement CallbackDebug { get; set; }
    }

    public class CallbackDebugElement
    {
        [XmlAttribute("includeExceptionDetailInFaults")]
        public bool IncludeExceptionDetailInFaults { get; set; }
    }
}

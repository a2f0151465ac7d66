// Stands in for a vCenter server's SOAP endpoint (/sdk) as the collector reaches it through the
// VimApi proxy. Written from the calls the collector makes: RetrieveServiceContent, Login,
// Logout, CreateCollectorForEvents, SetCollectorPageSize, RetrieveProperties (a collector's
// latestPage, named properties of an inventory object, or, for an object spec that traverses from
// the root folder, every inventory object with all or the named properties), ResetCollector, ReadPreviousEvents
// and DestroyCollector. It listens on loopback only and answers from a data file:
//
//   <vcenter>
//     <user name="admin" password="secret" />
//     <inventory>
//       <object type="VirtualMachine" id="vm-1"><property name="name">web01</property></object>
//     </inventory>
//     <events>
//       <event type="Event" key="1" createdTime="2026-01-01T10:00:00Z" userName="admin" />
//       <event type="EventEx" key="2" ... eventTypeId="..." />
//     </events>
//   </vcenter>
//
// Each request is noted in Calls ("Operation" names, in order).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace VCenterStub
{
    public sealed class VCenterServer : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Vim = "urn:vim25";
        private static readonly XNamespace Xsi = "http://www.w3.org/2001/XMLSchema-instance";

        private readonly XElement data;
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;
        private readonly Dictionary<string, Collector> collectors = new Dictionary<string, Collector>();
        private readonly List<string> calls = new List<string>();
        private readonly HashSet<string> sessions = new HashSet<string>();
        private int nextCollector;

        private sealed class Collector
        {
            public List<XElement> Events;
            public int PageSize = 10;
            public int Position;
        }

        public VCenterServer(string dataFile)
        {
            data = XElement.Load(dataFile);
            Port = FreePort();
            Url = "http://127.0.0.1:" + Port + "/sdk";
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/sdk/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        public int Port { get; private set; }

        public string Url { get; private set; }

        public IList<string> Calls
        {
            get { lock (calls) return calls.ToList(); }
        }

        public void Dispose()
        {
            listener.Close();
            thread.Join(5000);
        }

        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    Answer(context);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine(e);
                }
            }
        }

        private void Answer(HttpListenerContext context)
        {
            XElement request;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                request = XElement.Parse(reader.ReadToEnd());
            XElement operation = request.Element(Soap + "Body").Elements().First();
            string name = operation.Name.LocalName;
            lock (calls) calls.Add(name);

            string cookie = context.Request.Cookies["vmware_soap_session"]?.Value;
            XElement result;
            int status = 200;
            try
            {
                if (name != "RetrieveServiceContent" && name != "Login" && (cookie == null || !sessions.Contains(cookie)))
                    throw new InvalidOperationException("NotAuthenticated");
                result = Handle(name, operation, context);
            }
            catch (InvalidOperationException e)
            {
                status = 500;
                result = new XElement(Soap + "Fault",
                    new XElement("faultcode", "ServerFaultCode"),
                    new XElement("faultstring", e.Message));
            }

            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soapenv", Soap),
                new XAttribute(XNamespace.Xmlns + "xsi", Xsi),
                new XAttribute(XNamespace.Xmlns + "xsd", "http://www.w3.org/2001/XMLSchema"),
                new XElement(Soap + "Body", result));
            byte[] body = Encoding.UTF8.GetBytes(new XDocument(new XDeclaration("1.0", "utf-8", null), envelope).ToString());
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private XElement Handle(string name, XElement operation, HttpListenerContext context)
        {
            XElement response = new XElement(Vim + (name + "Response"));
            string target = (string)operation.Element(Vim + "_this");
            switch (name)
            {
                case "RetrieveServiceContent":
                    response.Add(new XElement(Vim + "returnval",
                        Mor("propertyCollector", "PropertyCollector", "propertyCollector"),
                        Mor("sessionManager", "SessionManager", "SessionManager"),
                        Mor("eventManager", "EventManager", "EventManager"),
                        Mor("rootFolder", "Folder", "group-d1")));
                    break;
                case "Login":
                    {
                        string user = (string)operation.Element(Vim + "userName");
                        string password = (string)operation.Element(Vim + "password");
                        if (!data.Elements("user").Any(u => (string)u.Attribute("name") == user && (string)u.Attribute("password") == password))
                            throw new InvalidOperationException("InvalidLogin");
                        string key = Guid.NewGuid().ToString();
                        lock (sessions) sessions.Add(key);
                        context.Response.Cookies.Add(new Cookie("vmware_soap_session", key, "/"));
                        response.Add(new XElement(Vim + "returnval",
                            new XElement(Vim + "key", key),
                            new XElement(Vim + "userName", user)));
                        break;
                    }
                case "Logout":
                    lock (sessions) sessions.Remove(context.Request.Cookies["vmware_soap_session"].Value);
                    break;
                case "CreateCollectorForEvents":
                    {
                        XElement time = operation.Element(Vim + "filter")?.Element(Vim + "time");
                        DateTime? begin = Time(time?.Element(Vim + "beginTime"));
                        DateTime? end = Time(time?.Element(Vim + "endTime"));
                        var events = data.Element("events")?.Elements("event")
                            .Where(e => (begin == null || CreatedTime(e) >= begin) && (end == null || CreatedTime(e) <= end))
                            .OrderBy(e => (int)e.Attribute("key")).ToList() ?? new List<XElement>();
                        string id;
                        lock (collectors)
                        {
                            id = "session[" + Guid.NewGuid() + "]" + (++nextCollector);
                            collectors[id] = new Collector { Events = events, Position = events.Count };
                        }
                        response.Add(Mor("returnval", "EventHistoryCollector", id));
                        break;
                    }
                case "SetCollectorPageSize":
                    {
                        Collector c = Find(target);
                        c.PageSize = (int)operation.Element(Vim + "maxCount");
                        c.Position = c.Events.Count;
                        break;
                    }
                case "ResetCollector":
                    {
                        // The view goes just before the latest page.
                        Collector c = Find(target);
                        c.Position = Math.Max(0, c.Events.Count - c.PageSize);
                        break;
                    }
                case "ReadPreviousEvents":
                    {
                        Collector c = Find(target);
                        int count = Math.Min((int)operation.Element(Vim + "maxCount"), c.Position);
                        // Newest first, as a backward page.
                        for (int i = c.Position - 1; i >= c.Position - count; i--)
                            response.Add(EventElement("returnval", c.Events[i]));
                        c.Position -= count;
                        break;
                    }
                case "DestroyCollector":
                    lock (collectors)
                    {
                        if (!collectors.Remove(target))
                            throw new InvalidOperationException("ManagedObjectNotFound");
                    }
                    break;
                case "RetrieveProperties":
                    foreach (XElement spec in operation.Elements(Vim + "specSet"))
                    {
                        string[] paths = spec.Elements(Vim + "propSet").SelectMany(p => p.Elements(Vim + "pathSet")).Select(p => p.Value).ToArray();
                        bool all = spec.Elements(Vim + "propSet").Any(p => (string)p.Element(Vim + "all") == "true");
                        foreach (XElement objectSet in spec.Elements(Vim + "objectSet"))
                        {
                            if (objectSet.Element(Vim + "selectSet") == null)
                            {
                                response.Add(ObjectContent(objectSet.Element(Vim + "obj"), paths));
                                continue;
                            }
                            // A traversal: the whole inventory.
                            foreach (XElement item in data.Element("inventory")?.Elements("object") ?? Enumerable.Empty<XElement>())
                                response.Add(InventoryContent(item, all, paths));
                        }
                    }
                    break;
                default:
                    throw new InvalidOperationException("MethodNotFound: " + name);
            }
            return response;
        }

        private XElement ObjectContent(XElement obj, string[] paths)
        {
            var content = new XElement(Vim + "returnval", Mor("obj", (string)obj.Attribute("type"), obj.Value));
            Collector collector = null;
            lock (collectors) collectors.TryGetValue(obj.Value, out collector);
            if (collector != null)
            {
                if (paths.Contains("latestPage"))
                {
                    var page = new XElement(Vim + "val", new XAttribute(Xsi + "type", "ArrayOfEvent"));
                    foreach (XElement e in collector.Events.Skip(Math.Max(0, collector.Events.Count - collector.PageSize)))
                        page.Add(EventElement("Event", e));
                    content.Add(new XElement(Vim + "propSet", new XElement(Vim + "name", "latestPage"), page));
                }
                return content;
            }
            XElement item = data.Element("inventory")?.Elements("object").FirstOrDefault(o => (string)o.Attribute("id") == obj.Value);
            if (item == null)
                throw new InvalidOperationException("ManagedObjectNotFound");
            return InventoryContent(item, false, paths);
        }

        private XElement InventoryContent(XElement item, bool all, string[] paths)
        {
            var content = new XElement(Vim + "returnval", Mor("obj", (string)item.Attribute("type"), (string)item.Attribute("id")));
            foreach (XElement property in item.Elements("property").Where(p => all || paths.Contains((string)p.Attribute("name"))))
            {
                content.Add(new XElement(Vim + "propSet",
                    new XElement(Vim + "name", (string)property.Attribute("name")),
                    new XElement(Vim + "val", new XAttribute(Xsi + "type", "xsd:string"), property.Value)));
            }
            return content;
        }

        private Collector Find(string id)
        {
            lock (collectors)
            {
                Collector c;
                if (!collectors.TryGetValue(id, out c))
                    throw new InvalidOperationException("ManagedObjectNotFound");
                return c;
            }
        }

        private static XElement Mor(string element, string type, string value)
        {
            return new XElement(Vim + element, new XAttribute("type", type), value);
        }

        private static DateTime CreatedTime(XElement e)
        {
            return DateTime.Parse((string)e.Attribute("createdTime"), CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        private static DateTime? Time(XElement e)
        {
            if (e == null)
                return null;
            return DateTime.Parse(e.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
        }

        private static XElement EventElement(string element, XElement e)
        {
            string type = (string)e.Attribute("type") ?? "Event";
            var result = new XElement(Vim + element, new XAttribute(Xsi + "type", type));
            foreach (string field in new[] { "key", "createdTime", "userName", "eventTypeId" })
            {
                XAttribute a = e.Attribute(field);
                if (a != null)
                    result.Add(new XElement(Vim + field, field == "createdTime" ? CreatedTime(e).ToString("yyyy-MM-ddTHH:mm:ss.fffZ", CultureInfo.InvariantCulture) : a.Value));
            }
            return result;
        }
    }
}

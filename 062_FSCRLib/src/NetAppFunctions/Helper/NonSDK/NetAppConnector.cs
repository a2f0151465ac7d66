/*
 * Sends XML requests to a filer's admin servlet over HTTP or HTTPS and turns the XML replies into
 * result objects. NetAppConnector holds the server, credentials and transport, and NetAppHelper
 * builds on them. Each public call creates a fresh HttpWebRequest and request document, appends
 * one query element under the netapp root, posts it with SendRequestForFiler and hands the reply
 * to a matching Process method. Those parsers share ProcessFilerResponse, which reads the status,
 * errno and reason attributes of the results element, and option replies must also carry a
 * cluster-constraint element. The typed option getters turn any status other than Passed into an
 * exception.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using System.Xml;

namespace FSCRLib.NetAppFunctions.Helper.NonSDK
{
    public class NetAppConnector
    {
        /// <summary>
        /// NetAppHelper reads these fields each time it builds a request; login and password are
        /// used only as the request credentials.
        /// </summary>
        protected string password = null;
        protected string login = null;
        protected string server = null;
        /// <summary>
        /// Starts at the enum's zero value; CreateRequestForFiler sets a scheme only for Http and
        /// Https.
        /// </summary>
        protected NetAppTransportType transport = 0;

        /// <summary>
        /// The getter returns a shallow MemberwiseClone. The setter copies the four connection
        /// fields from another connector, so connection settings can be passed between instances.
        /// </summary>
        public virtual NetAppConnector NaConnector
        {
            get { return (NetAppConnector)this.MemberwiseClone(); }
            set
            {
            this.login = value.login;
            this.password = value.password;
            this.server = value.server;
            this.transport = value.transport;
        }
        }
        /// <summary>
        /// Write-only: the value is read back only when a request is built.
        /// </summary>
        public string Login
        {
            set
            { this.login = value; }
        }
        public string Password
        {
            set
            { this.password = value; }
        }
        public string Server
        {
            get
            { return this.server; }
            set
            { this.server = value; }
        }
        public NetAppTransportType Transport { get { return transport; } set { transport = value; } }
    }

    public class NetAppHelper : NetAppConnector
    {
        /// <summary>
        /// Reads an option through GetOption and parses it with int.Parse, which throws for
        /// non-numeric or out-of-range text. Any other status becomes an exception whose message
        /// joins errno and reason. Example: errno 13 with reason X gives the message "13: X".
        /// </summary>
        public int GetIntegerOption(string option)
        {
            OptionGetResult result = this.GetOption(option);
            if (result.status != NetAppResultStatus.Passed)
            {
                throw new Exception(result.errno.ToString() + ": " + result.reason);
            }
            else
            {
                return int.Parse(result.value);
            }
        }
        /// <summary>
        /// Same as GetIntegerOption but parsed as long, so values beyond the int range are
        /// accepted.
        /// </summary>
        public long GetLongOption(string option)
        {
            OptionGetResult result = this.GetOption(option);
            if (result.status != NetAppResultStatus.Passed)
            {
                throw new Exception(result.errno.ToString() + ": " + result.reason);
            }
            else
            {
                return long.Parse(result.value);
            }
        }
        /// <summary>
        /// Returns the raw text of the value element without conversion.
        /// </summary>
        public string GetStringOption(string option)
        {
            OptionGetResult result = this.GetOption(option);
            if (result.status != NetAppResultStatus.Passed)
            {
                throw new Exception(result.errno.ToString() + ": " + result.reason);
            }
            else
            {
                return result.value;
            }
        }
        /// <summary>
        /// Only the exact lowercase text "on" gives true; "off", "On" or any other value gives
        /// false.
        /// </summary>
        public bool GetBoolOption(string option)
        {
            OptionGetResult result = this.GetOption(option);
            if (result.status != NetAppResultStatus.Passed)
            {
                throw new Exception(result.errno.ToString() + ": " + result.reason);
            }
            else
            {
                if (result.value == "on")
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Compares against a caller-given value instead of "on", using exact ordinal string
        /// equality. For example, value "enable" is true only if the option reads exactly "enable".
        /// </summary>
        public bool GetBoolOption(string option, string value)
        {
            OptionGetResult result = this.GetOption(option);
            if (result.status != NetAppResultStatus.Passed)
            {
                throw new Exception(result.errno.ToString() + ": " + result.reason);
            }
            else
            {
                if (result.value == value)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Builds an invoke-system-command request with the command as the first arg and each extra
        /// argument after it. The returned status is not checked here; callers read status,
        /// cliOutput and cliResultValue themselves.
        /// </summary>
        public CommandResult InvokeSystemCommand(string command, params string[] args)
        {
            HttpWebRequest request = this.CreateRequestForFiler();
            XmlDocument doc = this.CreateXmlDoc();
            this.AddInvokeSystemCommandParams(doc, command, args);
            XmlDocument rv = this.SendRequestForFiler(request, doc);
            CommandResult cResult = this.ProcessInvokeCommandResponse(rv);
            return cResult;
        }
        /// <summary>
        /// Sends options-get with the option name. A failed reply is returned with its status set
        /// and no value, while a passed reply must contain exactly one value element.
        /// </summary>
        public OptionGetResult GetOption(string option)
        {
            OptionGetResult res = null;
            HttpWebRequest request = this.CreateRequestForFiler();
            XmlDocument doc = this.CreateXmlDoc();
            XmlNodeList list = doc.GetElementsByTagName(Queries.netapp);
            XmlElement query = doc.CreateElement(Queries.options_get);
            XmlElement name = doc.CreateElement(Queries.name);
            name.InnerText = option;
            query.AppendChild(name);
            // The only netapp element is the root added by CreateXmlDoc, so index 0 is where the
            // query goes.
            list[0].AppendChild(query);
            XmlDocument rv = this.SendRequestForFiler(request, doc);
            res = this.ProcessOptionGetResponse(rv);
            return res;
        }
        /// <summary>
        /// Sends options-set with name and value children. The reply's message, if present, is
        /// copied into the result.
        /// </summary>
        public OptionSetResult SetOption(string option, string value)
        {
            OptionSetResult res = null;
            HttpWebRequest request = this.CreateRequestForFiler();
            XmlDocument doc = this.CreateXmlDoc();
            XmlNodeList list = doc.GetElementsByTagName(Queries.netapp);
            XmlElement query = doc.CreateElement(Queries.options_set);
            XmlElement name = doc.CreateElement(Queries.name);
            XmlElement val = doc.CreateElement(Queries.value);
            name.InnerText = option;
            val.InnerText = value;
            query.AppendChild(name);
            query.AppendChild(val);
            list[0].AppendChild(query);
            XmlDocument rv = this.SendRequestForFiler(request, doc);
            res = this.ProcessOptionSetResponse(rv);
            return res;
        }
        /// <summary>
        /// Posts the document and loads the reply as XML. A non-success HTTP status surfaces as a
        /// WebException from GetResponse.
        /// </summary>
        private XmlDocument SendRequestForFiler(HttpWebRequest request, XmlDocument doc)
        {
            XmlWriter writer = null;
            // Get the string from DOM> 
            string xmlString = doc.OuterXml;
            // Convert string to byte[] 
            ASCIIEncoding encoding = new ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(xmlString);
            // ContentLength must be set before the request stream is opened. It is taken from the
            // ASCII bytes of OuterXml, and the document is then written again to the stream
            // through an ASCII XmlTextWriter.
            request.ContentLength = bytes.Length;
            // Get the request stream and write the request to the server.
            Stream strm = request.GetRequestStream();
            writer = new XmlTextWriter(strm, System.Text.Encoding.ASCII);
            doc.WriteContentTo(writer);
            writer.Flush();
            // Closing the writer and the stream completes the request body before GetResponse
            // sends the request and waits for the reply.
            writer.Close();
            strm.Flush();
            strm.Close();
            // Get the response from the server. 
            Stream rspStrm = request.GetResponse().GetResponseStream();
            // A null XmlResolver keeps Load from fetching the DTD or any other external resource
            // the reply names.
            XmlDocument rv = new XmlDocument() { XmlResolver = null };
            rv.Load(rspStrm);
            return rv;
        }

        /// <summary>
        /// Produces the skeleton every request shares: an XML declaration, a DOCTYPE naming netapp
        /// with the NetAppElement.dtd system id, and an empty netapp root carrying version 1.0 and
        /// the admin namespace.
        /// </summary>
        private XmlDocument CreateXmlDoc()
        {
            XmlDocument doc;
            XmlDeclaration dec;
            XmlDocumentType docType;
            XmlElement root;
            doc = new XmlDocument() { XmlResolver = null };
            dec = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(dec);
            // Get and add new DTD
            docType = doc.CreateDocumentType(Queries.netapp, null, Queries.uri, null);
            doc.AppendChild(docType);
            // Create Root and its elements
            root = doc.CreateElement(Queries.netapp);
            root.SetAttribute(Queries.version, Queries.defaultVersion);
            root.SetAttribute(Queries.xmlns, Queries.defaultNamespaceUrl);
            doc.AppendChild(root);
            return doc;
        }

        /// <summary>
        /// Builds a POST to the admin servlet path on the stored server, with the stored login and
        /// password, no proxy and PreAuthenticate set.
        /// </summary>
        private HttpWebRequest CreateRequestForFiler()
        {
            UriBuilder builder = new UriBuilder();
            builder.Host = server;
            builder.Path = Queries.path;
            // ServicePointManager settings are process-wide, so this setting and the HTTPS
            // certificate callback below affect every later request in the process, not only this
            // one.
            ServicePointManager.Expect100Continue = false;
            // A transport other than Http or Https leaves the UriBuilder's default scheme in
            // place.
            switch (transport)
            {
                case NetAppTransportType.Http:
                    builder.Scheme = Uri.UriSchemeHttp;
                    break;

                case NetAppTransportType.Https:
                    builder.Scheme = Uri.UriSchemeHttps;
                    ServicePointManager.ServerCertificateValidationCallback =
                        new RemoteCertificateValidationCallback(FSSnapFunctions.ApproveServerCertificate);
                    break;
            }
            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(builder.Uri);
            request.Method = Queries.method;
            request.ContentType = Queries.content_type;
            request.Credentials = new NetworkCredential(login, password);
            // An empty proxy sends the request straight to the server, whatever the system proxy
            // settings are.
            request.Proxy = GlobalProxySelection.GetEmptyWebProxy();
            request.PreAuthenticate = true;
            return request;
        }

        /// <summary>
        /// Example: for command "vol" with args "status" and "vol0", the root gets an
        /// invoke-system-command element holding args, which holds three arg elements in that
        /// order.
        /// </summary>
        private void AddInvokeSystemCommandParams(XmlDocument doc, string command, string[] args)
        {
            XmlElement param, args_node, arg;
            XmlNodeList list = doc.GetElementsByTagName(Queries.netapp);
            // create arguments and set up with value
            param = doc.CreateElement(Queries.invoke_system_command); ;
            args_node = doc.CreateElement(Queries.args);
            arg = doc.CreateElement(Queries.arg);
            arg.InnerText = command;
            args_node.AppendChild(arg);
            foreach (string a in args)
            {
                arg = doc.CreateElement(Queries.arg);
                arg.InnerText = a;
                args_node.AppendChild(arg);
            }
            // arguments to main DOM
            param.AppendChild(args_node);
            list[0].AppendChild(param);
        }

        /// <summary>
        /// A failed status returns early with value unset. On success, more or fewer than one value
        /// element raises an exception.
        /// </summary>
        private OptionGetResult ProcessOptionGetResponse(XmlDocument doc)
        {
            XmlDocument rv = doc as XmlDocument;
            OptionResult or = this.ProcessOptionResponse(rv);
            OptionGetResult option = new OptionGetResult(or);
            if (or.status != NetAppResultStatus.Passed)
            {
                return option;
            }
            XmlNodeList list = rv.GetElementsByTagName(Queries.value);
            if (list.Count != 1)
            {
                throw new Exception(Queries.error_ex_value);
            }
            option.value = list[0].InnerText;
            return option;
        }
        private OptionSetResult ProcessOptionSetResponse(XmlDocument doc)
        {
            XmlDocument rv = doc as XmlDocument;
            OptionResult or = this.ProcessOptionResponse(rv);
            OptionSetResult option = new OptionSetResult(or);
            if (or.status != NetAppResultStatus.Passed)
            {
                return option;
            }
            // The message element is optional and is copied only when exactly one is present.
            XmlNodeList list = rv.GetElementsByTagName(Queries.message);
            if (list.Count == 1)
            {
                option.message = list[0].InnerText;
            }
            return option;
        }
        /// <summary>
        /// Shared by every parser: it stores the raw reply text in xml and requires exactly one
        /// results element. Status comes from that element's status attribute. Errno and reason are
        /// read only when status is "failed", and errno must parse as an integer. Status text other
        /// than "failed" or "passed" leaves status at its default.
        /// </summary>
        private Result ProcessFilerResponse(XmlDocument doc)
        {
            Result res = new Result();
            res.xml = doc.OuterXml;
            XmlNodeList list = doc.GetElementsByTagName(Queries.results);
            if (list.Count != 1)
            {
                throw new Exception(Queries.error_ex_netapp);
            }
            // process attributes
            XmlNode node = list[0].Attributes.GetNamedItem(Queries.status);
            if (node.InnerText == Queries.failed)
            {
                res.status = NetAppResultStatus.Failed;
            }
            else if (node.InnerText == Queries.passed)
            {
                res.status = NetAppResultStatus.Passed;
            }
            // process errno if Failed
            if (res.status == NetAppResultStatus.Failed)
            {
                XmlNode errnoNode = list[0].Attributes.GetNamedItem(Queries.errno);
                res.errno = int.Parse(errnoNode.InnerText);
                XmlNode reasonNode = list[0].Attributes.GetNamedItem(Queries.reason);
                res.reason = reasonNode.InnerText;
            }
            return res;
        }
        /// <summary>
        /// A passed reply must hold exactly one cluster-constraint element, whose text is mapped to
        /// the ClusterConstraint enum. Text matching none of the five cases leaves
        /// clusterConstraint at its default.
        /// </summary>
        private OptionResult ProcessOptionResponse(XmlDocument doc)
        {
            OptionResult res = new OptionResult(this.ProcessFilerResponse(doc));
            if (res.status == NetAppResultStatus.Passed)
            {
                XmlNodeList list = doc.GetElementsByTagName(Queries.ClusterConstraint);
                if (list.Count != 1)
                {
                    throw new Exception(Queries.error_ex_constraint);
                }
                //process result
                switch (list[0].InnerText)
                {
                    case Queries.ClusterConstraint_None:
                        res.clusterConstraint = ClusterConstraint.None;
                        break;

                    case Queries.ClusterConstraint_OnlyOne:
                        res.clusterConstraint = ClusterConstraint.OnlyOne;
                        break;

                    case Queries.ClusterConstraint_SamePreferred:
                        res.clusterConstraint = ClusterConstraint.SamePreferred;
                       break;

                    case Queries.ClusterConstraint_SameRequired:
                        res.clusterConstraint = ClusterConstraint.SameRequired;
                       break;

                    case Queries.ClusterConstraint_Unknown:
                        res.clusterConstraint = ClusterConstraint.Unknown;
                        break;
                }
            }
            return res;
        }
        /// <summary>
        /// Reads the first cli-output and cli-result-value elements when they exist, whatever the
        /// status. cli-result-value must be an integer, or int.Parse throws.
        /// </summary>
        private CommandResult ProcessInvokeCommandResponse(XmlDocument doc)
        {
            CommandResult cResult = new CommandResult(this.ProcessFilerResponse(doc));
            XmlNodeList list = doc.GetElementsByTagName(Queries.cli_output);
            if (list.Count > 0)
            {
                cResult.cliOutput = list[0].InnerText;
            }
            list = doc.GetElementsByTagName(Queries.cli_result_value);
            if (list.Count > 0)
            {
                cResult.cliResultValue = int.Parse(list[0].InnerText);
            }
            return cResult;
        }

        /// <summary>
        /// Element names, attribute names and request constants. The cluster constraint texts are
        /// const because switch case labels need compile-time constants; the rest are static
        /// readonly.
        /// </summary>
        private static class Queries
        {
            // XML declaration and DTD
            public static readonly string netapp = "netapp";
            public static readonly string xmlns = "xmlns";
            public static readonly string version = "version";
            public static readonly string uri = "NetAppElement.dtd";
            // DTD atributes
            public static readonly string failed = "failed";
            public static readonly string passed = "passed";
            public static readonly string status = "status";
            public static readonly string errno = "errno";
            public static readonly string reason = "reason";
            // netapp node
            public static readonly string results = "results";
            // requests
            public static readonly string defaultNamespaceUrl = "http://www.netapp.com/filer/admin";
            public static readonly string defaultVersion = "1.0";
            public static readonly string path = "servlets/netapp.servlets.admin.XMLrequest_filer";
            public static readonly string method = "POST";
            public static readonly string content_type = "text/xml";
            public static readonly string invoke_system_command = "invoke-system-command";
            public static readonly string args = "args";
            public static readonly string arg = "arg";
            public static readonly string cli_result_value = "cli-result-value";
            public static readonly string cli_output = "cli-output";
            public static readonly string options_get = "options-get";
            public static readonly string options_set = "options-set";
            public static readonly string name = "name";
            public static readonly string value = "value";
            public static readonly string message = "message";
            public static readonly string error_ex_netapp = "NetAppFilerConnector.ProcessFilerResponse{1}";
            public static readonly string error_ex_value = "NetAppFilerConnector.ProcessOptionGetResponse{1}";
            public static readonly string error_ex_constraint = "NetAppFilerConnector.ProcessFilerResponse{1}";
            public static readonly string ClusterConstraint = "cluster-constraint";
            public const string ClusterConstraint_None = "cluster-wide";
            public const string ClusterConstraint_OnlyOne = "only-one-cluster";
            public const string ClusterConstraint_SamePreferred = "same-cluster-preferred";
            public const string ClusterConstraint_SameRequired = "same-cluster-required";
            public const string ClusterConstraint_Unknown = "unknown";
        }
    }

    /// <summary>
    /// Adds the option's value text, which ProcessOptionGetResponse fills only on a passed reply.
    /// The constructor sets clusterConstraint from the given result after the base constructor
    /// runs.
    /// </summary>
    public class OptionGetResult : OptionResult
    {
        public string value;
        public OptionGetResult(OptionResult or) : base(or)
        {
            this.clusterConstraint = or.clusterConstraint;
        }
    }

    /// <summary>
    /// Adds the optional message from an options-set reply, along with the same clusterConstraint
    /// copy.
    /// </summary>
    public class OptionSetResult : OptionResult
    {
        public string message;

        public OptionSetResult(OptionResult or)
            : base(or)
        {
            this.clusterConstraint = or.clusterConstraint;
        }
    }

    /// <summary>
    /// Common reply fields: status from the results element, errno and reason for failures, and xml
    /// holding the full reply text. The copy constructor carries all four into derived results.
    /// </summary>
    public class Result
    {
        public NetAppResultStatus status;
        public int errno;
        public string reason;
        public string xml;

        public Result(Result res)
        {
            this.status = res.status;
            this.errno = res.errno;
            this.reason = res.reason;
            this.xml = res.xml;
        }
    }
}

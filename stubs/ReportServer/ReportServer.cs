// Stands in for an SSRS 2005 report server as the product's SOAP proxies reach it, listening on
// loopback only:
//   ReportService2005.asmx:   ListChildren, GetPolicies, SetPolicies, ListRoles;
//   ReportExecution2005.asmx: ListRenderingExtensions, LoadReport, SetExecutionParameters, Render,
//                             ResetExecution2 (the execution is named by the ExecutionHeader).
// Its catalog is a folder: each subfolder is a report server folder and each "<name>.csv" file a
// report "<name>" holding its rows (first line the column names, then one row a line, comma
// separated). A report is rendered from its rows, keeping only the rows whose value in a column
// is among the values of the parameter of that column's name; parameters that name no column are
// listed in the HTML output only. It renders CSV and HTML4.0. The root folder's policies are kept
// in "Policies.xml" of the catalog folder. Each request is noted in Calls ("Operation" names).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace ReportServerStub
{
    public sealed class ReportServer : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Rs = "http://schemas.microsoft.com/sqlserver/2005/06/30/reporting/reportingservices";
        private const string ReportFileExtension = ".csv";
        private const string PoliciesFile = "Policies.xml";

        // The item-level roles a 2005 report server defines.
        private static readonly string[][] ItemRoles =
        {
            new[] { "Browser", "May view folders, reports and subscribe to reports." },
            new[] { "Content Manager", "May manage content in the Report Server." },
            new[] { "My Reports", "May publish reports and linked reports; manage folders, reports and resources in a users My Reports folder." },
            new[] { "Publisher", "May publish reports and linked reports to the Report Server." },
            new[] { "Report Builder", "May view report definitions." },
        };

        private readonly string catalog;
        private readonly HttpListener listener = new HttpListener();
        private readonly Thread thread;
        private readonly Dictionary<string, Execution> executions = new Dictionary<string, Execution>();
        private readonly List<string> calls = new List<string>();

        private sealed class Execution
        {
            public string ReportPath;
            public List<KeyValuePair<string, string>> Parameters = new List<KeyValuePair<string, string>>();
        }

        private sealed class SoapFault : Exception
        {
            public SoapFault(string message) : base(message)
            {
            }
        }

        public ReportServer(string catalogFolder)
        {
            catalog = Path.GetFullPath(catalogFolder);
            if (!Directory.Exists(catalog))
            {
                throw new DirectoryNotFoundException(catalog);
            }
            int port = FreePort();
            Url = "http://127.0.0.1:" + port + "/ReportServer";
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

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
                ThreadPool.QueueUserWorkItem(_ => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            int status = 200;
            var header = new List<XElement>();
            XElement result;
            try
            {
                XElement request;
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request = XElement.Parse(reader.ReadToEnd());
                XElement operation = request.Element(Soap + "Body").Elements().First();
                string name = operation.Name.LocalName;
                lock (calls) calls.Add(name);
                string endpoint = context.Request.Url.AbsolutePath;
                if (endpoint.EndsWith("/ReportService2005.asmx", StringComparison.OrdinalIgnoreCase))
                {
                    result = Management(name, operation);
                }
                else if (endpoint.EndsWith("/ReportExecution2005.asmx", StringComparison.OrdinalIgnoreCase))
                {
                    string executionId = (string)request.Element(Soap + "Header")?.Element(Rs + "ExecutionHeader")?.Element(Rs + "ExecutionID");
                    result = Execute(name, operation, ref executionId);
                    if (executionId != null)
                    {
                        header.Add(new XElement(Rs + "ExecutionHeader", new XElement(Rs + "ExecutionID", executionId)));
                    }
                }
                else
                {
                    throw new SoapFault("No web service at " + endpoint + ".");
                }
            }
            catch (Exception e)
            {
                status = 500;
                header.Clear();
                result = new XElement(Soap + "Fault",
                    new XElement("faultcode", "soap:Server"),
                    new XElement("faultstring", e is SoapFault ? e.Message : e.ToString()));
            }
            var envelope = new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "soap", Soap),
                header.Count > 0 ? new XElement(Soap + "Header", header) : null,
                new XElement(Soap + "Body", result));
            byte[] body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
            context.Response.StatusCode = status;
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        private static XElement Response(string operation, params object[] content)
        {
            return new XElement(Rs + (operation + "Response"), content);
        }

        private static string Arg(XElement operation, string name)
        {
            return (string)operation.Element(Rs + name);
        }

        private XElement Management(string name, XElement operation)
        {
            switch (name)
            {
                case "ListChildren":
                    return Response(name, new XElement(Rs + "CatalogItems",
                        ListChildren(Arg(operation, "Item"), (bool)operation.Element(Rs + "Recursive"))));
                case "GetPolicies":
                    CheckRoot(Arg(operation, "Item"));
                    string file = Path.Combine(catalog, PoliciesFile);
                    XElement policies = File.Exists(file) ? XElement.Load(file) : new XElement(Rs + "Policies");
                    return Response(name, new XElement(Rs + "Policies", policies.Elements()), new XElement(Rs + "InheritParent", false));
                case "SetPolicies":
                    CheckRoot(Arg(operation, "Item"));
                    new XElement(Rs + "Policies", operation.Element(Rs + "Policies")?.Elements()).Save(Path.Combine(catalog, PoliciesFile));
                    return Response(name);
                case "ListRoles":
                    string scope = Arg(operation, "SecurityScope");
                    IEnumerable<string[]> roles = scope == "System" ? Enumerable.Empty<string[]>() : ItemRoles;
                    return Response(name, new XElement(Rs + "Roles",
                        roles.Select(r => new XElement(Rs + "Role", new XElement(Rs + "Name", r[0]), new XElement(Rs + "Description", r[1])))));
                default:
                    throw new SoapFault("ReportService2005 has no operation " + name + ".");
            }
        }

        private static void CheckRoot(string item)
        {
            if (item != "/")
            {
                throw new SoapFault("The item '" + item + "' has no policies of its own here: only the root folder '/' keeps them.");
            }
        }

        private IEnumerable<XElement> ListChildren(string item, bool recursive)
        {
            string folder = LocalPath(item);
            if (!Directory.Exists(folder))
            {
                throw new SoapFault("The item '" + item + "' cannot be found.");
            }
            string parent = item.TrimEnd('/');
            var items = new List<XElement>();
            foreach (string directory in Directory.GetDirectories(folder).OrderBy(d => d, StringComparer.Ordinal))
            {
                string path = parent + "/" + Path.GetFileName(directory);
                items.Add(CatalogItem(path, "Folder"));
                if (recursive)
                {
                    items.AddRange(ListChildren(path, true));
                }
            }
            foreach (string report in Directory.GetFiles(folder, "*" + ReportFileExtension).OrderBy(f => f, StringComparer.Ordinal))
            {
                items.Add(CatalogItem(parent + "/" + Path.GetFileNameWithoutExtension(report), "Report"));
            }
            return items;
        }

        private static XElement CatalogItem(string path, string type)
        {
            return new XElement(Rs + "CatalogItem",
                new XElement(Rs + "ID", Guid.NewGuid()),
                new XElement(Rs + "Name", path.Substring(path.LastIndexOf('/') + 1)),
                new XElement(Rs + "Path", path),
                new XElement(Rs + "Type", type));
        }

        private string LocalPath(string serverPath)
        {
            string relative = (serverPath ?? string.Empty).Trim('/').Replace('/', Path.DirectorySeparatorChar);
            string local = Path.GetFullPath(Path.Combine(catalog, relative));
            if (!local.StartsWith(catalog, StringComparison.Ordinal))
            {
                throw new SoapFault("The path '" + serverPath + "' is not valid.");
            }
            return local;
        }

        private XElement Execute(string name, XElement operation, ref string executionId)
        {
            if (name == "ListRenderingExtensions")
            {
                return Response(name, new XElement(Rs + "Extensions",
                    RenderingExtension("CSV", "CSV (comma delimited)"),
                    RenderingExtension("HTML4.0", "HTML 4.0")));
            }
            if (name == "LoadReport")
            {
                string report = Arg(operation, "Report");
                if (!File.Exists(LocalPath(report) + ReportFileExtension))
                {
                    throw new SoapFault("The item '" + report + "' cannot be found.");
                }
                executionId = Guid.NewGuid().ToString("N");
                var loaded = new Execution { ReportPath = report };
                lock (executions) executions[executionId] = loaded;
                return Response(name, ExecutionInfo(executionId, loaded));
            }
            Execution execution;
            lock (executions)
            {
                if (executionId == null || !executions.TryGetValue(executionId, out execution))
                {
                    throw new SoapFault("The report execution '" + executionId + "' has expired or cannot be found.");
                }
            }
            switch (name)
            {
                case "SetExecutionParameters":
                    execution.Parameters = operation.Element(Rs + "Parameters")?.Elements(Rs + "ParameterValue")
                        .Select(p => new KeyValuePair<string, string>((string)p.Element(Rs + "Name"), (string)p.Element(Rs + "Value")))
                        .ToList() ?? new List<KeyValuePair<string, string>>();
                    return Response(name, ExecutionInfo(executionId, execution));
                case "Render":
                    string format = Arg(operation, "Format");
                    string extension, mimeType;
                    byte[] content = Render(execution, format, out extension, out mimeType);
                    return Response(name,
                        new XElement(Rs + "Result", Convert.ToBase64String(content)),
                        new XElement(Rs + "Extension", extension),
                        new XElement(Rs + "MimeType", mimeType),
                        new XElement(Rs + "Encoding", "utf-8"),
                        new XElement(Rs + "Warnings"),
                        new XElement(Rs + "StreamIds"));
                case "ResetExecution2":
                    execution.Parameters.Clear();
                    return Response(name, ExecutionInfo(executionId, execution));
                default:
                    throw new SoapFault("ReportExecution2005 has no operation " + name + ".");
            }
        }

        private static XElement RenderingExtension(string name, string localizedName)
        {
            return new XElement(Rs + "Extension",
                new XElement(Rs + "ExtensionType", "Render"),
                new XElement(Rs + "Name", name),
                new XElement(Rs + "LocalizedName", localizedName),
                new XElement(Rs + "Visible", true));
        }

        private static XElement ExecutionInfo(string executionId, Execution execution)
        {
            return new XElement(Rs + "executionInfo",
                new XElement(Rs + "ExecutionID", executionId),
                new XElement(Rs + "ReportPath", execution.ReportPath));
        }

        private byte[] Render(Execution execution, string format, out string extension, out string mimeType)
        {
            string[] lines = File.ReadAllLines(LocalPath(execution.ReportPath) + ReportFileExtension)
                .Where(l => l.Length > 0).ToArray();
            string[] columns = lines.Length == 0 ? new string[0] : lines[0].Split(',');
            List<string[]> rows = lines.Skip(1).Select(l => l.Split(',')).Where(row => Keeps(columns, row, execution.Parameters)).ToList();
            var text = new StringBuilder();
            if (string.Equals(format, "CSV", StringComparison.OrdinalIgnoreCase))
            {
                extension = "csv";
                mimeType = "text/csv";
                text.Append(string.Join(",", columns)).Append("\r\n");
                foreach (string[] row in rows)
                {
                    text.Append(string.Join(",", row)).Append("\r\n");
                }
            }
            else if (string.Equals(format, "HTML4.0", StringComparison.OrdinalIgnoreCase))
            {
                extension = "html";
                mimeType = "text/html";
                string title = SecurityElement.Escape(execution.ReportPath.Substring(execution.ReportPath.LastIndexOf('/') + 1));
                text.Append("<html><head><title>").Append(title).Append("</title></head><body><h1>").Append(title).Append("</h1>");
                foreach (var parameter in execution.Parameters)
                {
                    text.Append("<p>").Append(SecurityElement.Escape(parameter.Key)).Append(": ").Append(SecurityElement.Escape(parameter.Value)).Append("</p>");
                }
                text.Append("<table><tr>").Append(string.Concat(columns.Select(c => "<th>" + SecurityElement.Escape(c) + "</th>"))).Append("</tr>");
                foreach (string[] row in rows)
                {
                    text.Append("<tr>").Append(string.Concat(row.Select(v => "<td>" + SecurityElement.Escape(v) + "</td>"))).Append("</tr>");
                }
                text.Append("</table></body></html>");
            }
            else
            {
                throw new SoapFault("The rendering extension '" + format + "' is not registered on this report server.");
            }
            return Encoding.UTF8.GetBytes(text.ToString());
        }

        private static bool Keeps(string[] columns, string[] row, List<KeyValuePair<string, string>> parameters)
        {
            foreach (var byName in parameters.GroupBy(p => p.Key, StringComparer.OrdinalIgnoreCase))
            {
                int column = Array.FindIndex(columns, c => string.Equals(c, byName.Key, StringComparison.OrdinalIgnoreCase));
                if (column >= 0 && !byName.Any(p => column < row.Length && string.Equals(row[column], p.Value, StringComparison.OrdinalIgnoreCase)))
                {
                    return false;
                }
            }
            return true;
        }
    }
}

// Stands in for SharePoint's diagnostics service base (Microsoft.SharePoint.Administration): a farm
// diagnostics service publishes its areas and categories and writes trace (ULS) and event lines; here
// both go, one tab-separated line each, to the farm's log file (SPFarm.LogFile).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Microsoft.SharePoint.Administration
{
    public enum TraceSeverity { None = 0, Unexpected = 1, Monitorable = 15, High = 20, Medium = 50, Verbose = 100, VerboseEx = 200 }

    public enum EventSeverity { None = 0, ErrorCritical = 1, Error = 10, Warning = 50, Information = 80, Verbose = 100 }

    public class SPDiagnosticsCategory
    {
        public SPDiagnosticsCategory(string name, string localizedName, TraceSeverity traceDefault, EventSeverity eventDefault,
            uint messageId, uint id, bool hidden, bool shadow)
        {
            Name = name;
            TraceSeverity = traceDefault;
            EventSeverity = eventDefault;
            Id = id;
        }

        public string Name { get; private set; }
        public uint Id { get; private set; }
        public TraceSeverity TraceSeverity { get; set; }
        public EventSeverity EventSeverity { get; set; }
        public SPDiagnosticsArea Area { get; internal set; }
    }

    public class SPDiagnosticsCategoryCollection : List<SPDiagnosticsCategory>
    {
        public SPDiagnosticsCategory this[string name]
        {
            get { return this.FirstOrDefault(c => c.Name == name); }
        }
    }

    public class SPDiagnosticsArea
    {
        public SPDiagnosticsArea(string name, uint id, uint messageId, bool hidden, IEnumerable<SPDiagnosticsCategory> categories)
        {
            Name = name;
            Categories = new SPDiagnosticsCategoryCollection();
            foreach (var category in categories)
            {
                category.Area = this;
                Categories.Add(category);
            }
        }

        public string Name { get; private set; }
        public SPDiagnosticsCategoryCollection Categories { get; private set; }
    }

    public class SPDiagnosticsAreaCollection : List<SPDiagnosticsArea>
    {
        public SPDiagnosticsArea this[string name]
        {
            get { return this.FirstOrDefault(a => a.Name == name); }
        }
    }

    public abstract class SPDiagnosticsServiceBase : SPService
    {
        private SPDiagnosticsAreaCollection areas;

        protected SPDiagnosticsServiceBase()
        {
        }

        protected SPDiagnosticsServiceBase(string name, SPFarm farm)
            : base(name, farm)
        {
        }

        public SPDiagnosticsAreaCollection Areas
        {
            get
            {
                if (areas == null)
                {
                    areas = new SPDiagnosticsAreaCollection();
                    areas.AddRange(ProvideAreas());
                }
                return areas;
            }
        }

        protected virtual IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            return Enumerable.Empty<SPDiagnosticsArea>();
        }

        public static T GetLocal<T>() where T : SPDiagnosticsServiceBase
        {
            return GetLocalToFarm<T>(SPFarm.Local);
        }

        public static T GetLocalToFarm<T>(SPFarm farm) where T : SPDiagnosticsServiceBase
        {
            return farm == null ? null : farm.Services.OfType<T>().FirstOrDefault();
        }

        public void WriteTrace(uint id, SPDiagnosticsCategory category, TraceSeverity severity, string output, params object[] data)
        {
            WriteLine("Trace", id, category, severity.ToString(), output, data);
        }

        public void WriteEvent(ushort id, SPDiagnosticsCategory category, EventSeverity severity, string output, params object[] data)
        {
            WriteLine("Event", id, category, severity.ToString(), output, data);
        }

        private void WriteLine(string kind, uint id, SPDiagnosticsCategory category, string severity, string output, object[] data)
        {
            if (category == null)
                throw new ArgumentNullException("category");
            var message = data != null && data.Length > 0 ? string.Format(CultureInfo.InvariantCulture, output, data) : output;
            var line = string.Join("\t", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.ff", CultureInfo.InvariantCulture), kind,
                category.Area != null ? category.Area.Name : string.Empty, category.Name, severity,
                id.ToString(CultureInfo.InvariantCulture), message.Replace('\n', ' ').Replace('\r', ' '));
            var file = (Farm ?? SPFarm.Local).LogFile;
            lock (typeof(SPDiagnosticsServiceBase))
            {
                File.AppendAllText(file, line + Environment.NewLine);
            }
        }
    }
}

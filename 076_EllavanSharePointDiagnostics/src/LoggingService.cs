/*
 * Registers a SharePoint diagnostics area for a farm and writes trace and event entries into it by
 * category name. A static set of Category descriptors, built once by GetCategories, feeds
 * ProvideAreas, which turns each descriptor into an SPDiagnosticsCategory under the area named by
 * AreaName. The write methods find the category again through the base class's Areas collection
 * under that same AreaName, so a name passed to them must match a descriptor's Name. GetLocal and
 * Get return the instance the base class resolves for the local farm or for a given farm.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Permissions;

using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Security;

namespace Ellavan.SharePoint.Diagnostics
{
    [System.Runtime.InteropServices.Guid("C924ED91-CBB6-451A-84A6-30614E145D47")]
    public class LoggingService : SPDiagnosticsServiceBase
    {
        /// <summary>
        /// Built once per AppDomain when the type is first used, and shared by ProvideAreas and
        /// GetCategoryName.
        /// </summary>
        private static readonly HashSet<Category> categories = GetCategories();

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public LoggingService()
            : base(DefaultAreaName, SPFarm.Local)
        {
            // The write methods index Areas by AreaName, so it must hold the name the area was
            // registered under in ProvideAreas.
            this.AreaName = DefaultAreaName;
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public LoggingService(SPFarm farm)
            : base(DefaultAreaName, farm)
        { }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public LoggingService(string name, SPFarm farm)
            : base(name, farm)
        {
            this.AreaName = DefaultAreaName;
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public static LoggingService GetLocal()
        {
            return GetLocal<LoggingService>();
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public static LoggingService Get(SPFarm farm)
        {
            return GetLocalToFarm<LoggingService>(farm);
        }

        public static string DefaultAreaName { get { return "Ellavan Auditor"; } }

        public string AreaName { get; private set; }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        protected override IEnumerable<SPDiagnosticsArea> ProvideAreas()
        {
            // Yields exactly one area, and each Category becomes one SPDiagnosticsCategory
            // carrying its Name and its default trace and event severities.
            yield return new SPDiagnosticsArea(
                AreaName,
                0u,
                0u,
                false,
                categories.Select(i => new SPDiagnosticsCategory(i.Name, null, i.TraceDefaultSeverity, i.EventDefaultSeverity,
                                                                 0u, 0u, false, true)));
        }

        private static string ProductName { get { return "Ellavan Auditor for SharePoint"; } }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public void WriteTrace(string categoryName, TraceSeverity severity, string message)
        {
            // Calls the format overload with no arguments, so the message itself is used as the
            // format string.
            this.WriteTraceFormat(categoryName, severity, message);
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public void WriteTraceFormat(string categoryName, TraceSeverity severity, string format, params string[] arg)
        {
            // Looks the category up through the registered area, so the base writer receives an
            // SPDiagnosticsCategory and not the private Category descriptor.
            var category = Areas[AreaName].Categories[categoryName];
            // ToArray<object> copies the params strings into the object array the base WriteTrace
            // takes, and 1u is the same identifier on every entry.
            base.WriteTrace(1u, category, severity, format, arg.ToArray<object>());
        }
        
        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public void WriteEvent(string categoryName, EventSeverity severity, string message)
        {
            this.WriteEventFormat(categoryName, severity, message);
        }

        [SharePointPermission(SecurityAction.InheritanceDemand, ObjectModel = true)]
        [SharePointPermission(SecurityAction.LinkDemand, ObjectModel = true)]
        public void WriteEventFormat(string categoryName, EventSeverity severity, string format, params string[] arg)
        {
            var category = Areas[AreaName].Categories[categoryName];
            base.WriteEvent(1, category, severity, format, arg.ToArray<object>());
        }

        /// <summary>
        /// Returns the Name of the descriptor whose Id matches, or null when none does, because
        /// FirstOrDefault yields null for an empty sequence of strings.
        /// </summary>
        public static string GetCategoryName(SharePointCategoryId categoryId)
        {
            var categoryNames = 
                from i in categories 
                where i.Id == categoryId 
                select i.Name;
            return categoryNames.FirstOrDefault();
        }

        private static HashSet<Category> GetCategories()
        {
            // The set holds one descriptor, for Spa, with a trace default of Medium and no event
            // default.
            return new HashSet<Category>
            {
                new Category(SharePointCategoryId.Spa) { Name = ProductName, TraceDefaultSeverity = TraceSeverity.Medium, EventDefaultSeverity = EventSeverity.None }
            };
        }

        /// <summary>
        /// Equality and hashing use only Id, so the HashSet keeps at most one descriptor per Id,
        /// and a second one with the same Id is dropped by HashSet.Add without an error.
        /// </summary>
        private class Category : IEquatable<Category>
        {
            public Category(SharePointCategoryId id)
            {
                this.Id = id;
            }

            public SharePointCategoryId Id { get; private set; }
            public string Name { get; set; }
            public TraceSeverity TraceDefaultSeverity { get; set; }
            public EventSeverity EventDefaultSeverity { get; set; }

            public override bool Equals(object obj)
            {
                return this.Equals(obj as Category);
            }

            public bool Equals(Category other)
            {
                return other != null && this.Id == other.Id;
            }

            public override int GetHashCode()
            {
                return this.Id.GetHashCode();
            }
        }
    }
}

// Stands in for SharePoint's event receiver definitions, event properties and farm features
// (Microsoft.SharePoint): SPEvents raises the receivers registered on a site, web or list (their class
// created by name, as SharePoint does) for what is added, changed or deleted through this stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint
{
    public class SPEventReceiverDefinition
    {
        internal SPEventReceiverDefinitionCollection Owner;
        internal bool Stored;

        public Guid Id { get; } = Guid.NewGuid();
        public string Name { get; set; }
        public string Assembly { get; set; }
        public string Class { get; set; }
        public SPEventReceiverType Type { get; set; }
        public SPEventReceiverSynchronization Synchronization { get; set; }
        public int SequenceNumber { get; set; } = 10000;

        public void Update()
        {
            if (!Stored)
            {
                Owner.Items.Add(this);
                Stored = true;
            }
        }

        public void Delete()
        {
            Owner.Items.Remove(this);
            Stored = false;
        }
    }

    public class SPEventReceiverDefinitionCollection : IEnumerable<SPEventReceiverDefinition>
    {
        internal readonly List<SPEventReceiverDefinition> Items = new List<SPEventReceiverDefinition>();

        public int Count { get { return Items.Count; } }

        public SPEventReceiverDefinition this[int index] { get { return Items[index]; } }

        /// <summary>A new definition; Update stores it in this collection.</summary>
        public SPEventReceiverDefinition Add()
        {
            return new SPEventReceiverDefinition { Owner = this };
        }

        public void Add(SPEventReceiverType type, string assembly, string className)
        {
            var definition = Add();
            definition.Type = type;
            definition.Assembly = assembly;
            definition.Class = className;
            definition.Update();
        }

        public IEnumerator<SPEventReceiverDefinition> GetEnumerator() { return Items.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPEventPropertiesBase
    {
        public SPEventReceiverType EventType { get; internal set; }
        public Guid SiteId { get; internal set; }
        public string UserLoginName { get; internal set; }
        public string UserDisplayName { get; internal set; }
        public bool Cancel { get; set; }
        public string ErrorMessage { get; set; }
    }

    public class SPItemEventProperties : SPEventPropertiesBase
    {
        public SPWeb Web { get; internal set; }
        public string WebUrl { get { return Web.Url; } }
        public SPList List { get; internal set; }
        public Guid ListId { get { return List.ID; } }
        public string ListTitle { get { return List.Title; } }
        public SPListItem ListItem { get; internal set; }
        public int ListItemId { get; internal set; }
        public string BeforeUrl { get; internal set; }
        public string AfterUrl { get; internal set; }
    }

    public class SPListEventProperties : SPEventPropertiesBase
    {
        public SPWeb Web { get; internal set; }
        public Guid WebId { get { return Web.ID; } }
        public SPList List { get; internal set; }
        public Guid ListId { get { return List.ID; } }
        public string ListTitle { get { return List.Title; } }
    }

    public class SPWebEventProperties : SPEventPropertiesBase
    {
        public SPWeb Web { get; internal set; }
        public Guid WebId { get { return Web.ID; } }
        public string FullUrl { get { return Web.Url; } }
        public string ServerRelativeUrl { get { return Web.ServerRelativeUrl; } }
        public string NewServerRelativeUrl { get; internal set; }
    }

    /// <summary>Raises the receivers registered for an event, as SharePoint does for its own operations.</summary>
    public static class SPEvents
    {
        /// <summary>The user the events name (SharePoint takes it from the request).</summary>
        public static string CurrentUserLogin { get; set; } = "i:0#.w|EXAMPLE\\user";

        public static string CurrentUserDisplayName { get; set; } = "User";

        private static IEnumerable<T> Receivers<T>(IEnumerable<SPEventReceiverDefinition> definitions, SPEventReceiverType type) where T : class
        {
            foreach (var definition in definitions.Where(d => d.Type == type).OrderBy(d => d.SequenceNumber))
            {
                var receiverType = Type.GetType(definition.Class + ", " + definition.Assembly, true);
                yield return (T)Activator.CreateInstance(receiverType, true);
            }
        }

        internal static void RaiseItem(SPListItem item, SPEventReceiverType type)
        {
            var list = item.ParentList;
            var properties = new SPItemEventProperties
            {
                EventType = type, SiteId = list.ParentWeb.SiteData.Id, Web = list.ParentWeb, List = list,
                ListItem = type == SPEventReceiverType.ItemDeleted || type == SPEventReceiverType.ItemAdding ? null : item,
                ListItemId = item.ID, BeforeUrl = item.Url, AfterUrl = item.Url,
                UserLoginName = CurrentUserLogin, UserDisplayName = CurrentUserDisplayName
            };
            foreach (var receiver in Receivers<SPItemEventReceiver>(list.EventReceivers, type))
            {
                var method = typeof(SPItemEventReceiver).GetMethod(Name(type));
                Invoke(method, receiver, properties);
            }
            if (type == SPEventReceiverType.ItemAdded || type == SPEventReceiverType.ItemUpdated || type == SPEventReceiverType.ItemDeleted)
                list.Audit.Audited(type == SPEventReceiverType.ItemDeleted ? SPAuditMaskType.Delete : SPAuditMaskType.Update,
                    type == SPEventReceiverType.ItemDeleted ? SPAuditEventType.Delete : SPAuditEventType.Update, null);
        }

        internal static void RaiseList(SPList list, SPEventReceiverType type)
        {
            var web = list.ParentWeb;
            var properties = new SPListEventProperties
            {
                EventType = type, SiteId = web.SiteData.Id, Web = web, List = list,
                UserLoginName = CurrentUserLogin, UserDisplayName = CurrentUserDisplayName
            };
            foreach (var receiver in Receivers<SPListEventReceiver>(web.EventReceivers.Concat(list.EventReceivers), type))
                Invoke(typeof(SPListEventReceiver).GetMethod(Name(type)), receiver, properties);
        }

        internal static void RaiseWeb(SPWeb owner, SPEventReceiverType type, SPWeb web)
        {
            var properties = new SPWebEventProperties
            {
                EventType = type, SiteId = web.SiteData.Id, Web = web, NewServerRelativeUrl = web.ServerRelativeUrl,
                UserLoginName = CurrentUserLogin, UserDisplayName = CurrentUserDisplayName
            };
            var definitions = new List<SPEventReceiverDefinition>();
            for (var w = owner; w != null; w = w.ParentWeb)
                definitions.AddRange(w.EventReceivers);
            definitions.AddRange(web.SiteData.EventReceivers);
            foreach (var receiver in Receivers<SPWebEventReceiver>(definitions.Distinct(), type))
                Invoke(typeof(SPWebEventReceiver).GetMethod(Name(type)), receiver, properties);
        }

        private static string Name(SPEventReceiverType type)
        {
            return type.ToString();
        }

        private static void Invoke(System.Reflection.MethodInfo method, object receiver, object properties)
        {
            try
            {
                method.Invoke(receiver, new[] { properties });
            }
            catch (System.Reflection.TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }

    public class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; set; }
    }

    public class SPFeaturePropertyCollection : IEnumerable<SPFeatureProperty>
    {
        private readonly List<SPFeatureProperty> items = new List<SPFeatureProperty>();

        public SPFeatureProperty this[string name] { get { return items.FirstOrDefault(p => p.Name == name); } }

        public void Add(SPFeatureProperty property) { items.Add(property); }

        public void Update() { }

        public IEnumerator<SPFeatureProperty> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class SPFeature
    {
        public Guid DefinitionId { get; internal set; }
        public SPFeatureDefinition Definition { get; internal set; }
        public SPFeaturePropertyCollection Properties { get; } = new SPFeaturePropertyCollection();
    }

    public class SPFeatureCollection : List<SPFeature>
    {
        public SPFeature this[Guid id] { get { return this.FirstOrDefault(f => f.DefinitionId == id); } }

        /// <summary>Activates a feature: its properties come from the definition, and its receiver's
        /// FeatureActivated is called.</summary>
        public SPFeature Add(Guid definitionId)
        {
            var definition = SPFarm.Local.FeatureDefinitions.First(d => d.Id == definitionId);
            var feature = new SPFeature { DefinitionId = definitionId, Definition = definition };
            foreach (var property in definition.DefaultProperties)
                feature.Properties.Add(new SPFeatureProperty(property.Key, property.Value));
            Add(feature);
            var receiver = definition.CreateReceiver();
            if (receiver != null)
                receiver.FeatureActivated(new SPFeatureReceiverProperties { Definition = definition, Feature = feature });
            return feature;
        }

        /// <summary>Deactivates a feature, calling its receiver's FeatureDeactivating first.</summary>
        public void Remove(Guid definitionId)
        {
            var feature = this[definitionId];
            var receiver = feature.Definition.CreateReceiver();
            if (receiver != null)
                receiver.FeatureDeactivating(new SPFeatureReceiverProperties { Definition = feature.Definition, Feature = feature });
            Remove(feature);
        }
    }

    public class SPFeatureQueryResultCollection : IEnumerable<SPFeature>, IDisposable
    {
        private readonly List<SPFeature> items;

        internal SPFeatureQueryResultCollection(IEnumerable<SPFeature> items)
        {
            this.items = items.ToList();
        }

        public IEnumerator<SPFeature> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
        public void Dispose() { }
    }

    public class SPFeatureReceiverProperties
    {
        public SPFeatureDefinition Definition { get; internal set; }
        public SPFeature Feature { get; internal set; }
    }
}

/*
 * Registers and removes the SharePoint event receivers that an audit configuration needs on a site
 * collection, a web or a list, and reports each outcome, per audit operation, to a change handler.
 * Each public call turns the configuration's operation sets into a list of receiver entries, each
 * pairing a receiver class with an SPEventReceiverType. It then passes that list to either the add
 * routine or the delete routine, together with a callback bound to the target's key. Those
 * routines call the callback once for each receiver definition they touch, passing null on success
 * or the caught exception. The callback maps the receiver type back to audit operations through
 * two static maps built from a single table. If the routine itself throws, every operation behind
 * the entry list is reported with that exception.
 */
namespace Ellavan.SharePoint.Audit
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.SharePoint;
    using Ellavan.SharePoint.Audit.Configurations;
    using Ellavan.SharePoint.Audit.EventReceivers;
    using Ellavan.SharePoint.Audit.Services.Interfaces;
    using Ellavan.Spa.Common;

    /// <summary>
    /// Instances hold no state; the only shared data are the two static read-only maps declared at
    /// the end of the class.
    /// </summary>
    class EventReceiverManager
    {
        /// <summary>
        /// At site-collection scope, receivers for site, web, list and item operations are all
        /// placed on the site collection's receiver collection.
        /// </summary>
        public void AddEventReceivers(SiteWrapper site, SiteAuditConfiguration configuration, IEventReceiverChangeHandler handler)
        {
            UpdateEventReceivers(site, configuration, AddEventReceiversCore, handler);
        }

        /// <summary>
        /// Removes definitions whose assembly, class and type match the entries built from the same
        /// configuration, so it should be given the configuration that was used to add them.
        /// </summary>
        public void DeleteEventReceivers(SiteWrapper site, SiteAuditConfiguration configuration, IEventReceiverChangeHandler handler)
        {
            UpdateEventReceivers(site, configuration, DeleteEventReceiversCore, handler);
        }

        /// <summary>
        /// At web scope, site operations are left out and the web, list and item operations are
        /// registered on the web's receiver collection.
        /// </summary>
        public void AddEventReceivers(WebSiteWrapper webSite, WebAuditConfiguration configuration, IEventReceiverChangeHandler handler)
        {
            UpdateEventReceivers(webSite, configuration, AddEventReceiversCore, handler);
        }

        public void DeleteEventReceivers(WebSiteWrapper webSite, WebAuditConfiguration configuration, IEventReceiverChangeHandler handler)
        {
            UpdateEventReceivers(webSite, configuration, DeleteEventReceiversCore, handler);
        }

        /// <summary>
        /// At list scope, only list and item operations are registered, on the list's own receiver
        /// collection.
        /// </summary>
        public void AddEventReceivers(ListWrapper list, ListAuditConfiguration configuration, IEventReceiverChangeHandler handler)
        {
            UpdateEventReceivers(list, configuration, AddEventReceiversCore, handler);
        }

        public void DeleteEventReceivers(ListWrapper list, ListAuditConfiguration configuration, IEventReceiverChangeHandler handler)
        {
            UpdateEventReceivers(list, configuration, DeleteEventReceiversCore, handler);
        }

        /// <summary>
        /// The action argument is AddEventReceiversCore or DeleteEventReceiversCore, and the
        /// callback passed to it is bound to this site's key and the given handler.
        /// </summary>
        private static void UpdateEventReceivers(SiteWrapper site, SiteAuditConfiguration config, Action<SPEventReceiverDefinitionCollection, IEnumerable<EventReceiverData>, Action<SPEventReceiverType, Exception>> updateEventReceiversAction, IEventReceiverChangeHandler handler)
        {
            // All four operation sets of the site configuration are used; GetEventReceiversData
            // skips any set that is null.
            var eventReceiversData = GetEventReceiversData(config.SiteOperations, config.WebOperations, config.ListOperations, config.ItemOperations);

            try
            {
                updateEventReceiversAction(site.Get().EventReceivers, eventReceiversData, (data, ex) => OnSiteReceiverUpdate(site.Key, data, ex, handler));
            }
            catch (Exception ex)
            {
                // When the routine fails as a whole, each entry's type is mapped back to its
                // operations and the results are merged. For example, entries for ItemUpdating and
                // ItemUpdated both yield ItemUpdated, and the hash set keeps it once. Entries
                // already reported by the callback before the throw are reported again here.
                var affectedOperations = eventReceiversData.SelectMany(i => GetReleatedAuditOperations(i.Type)).ConvertToHashSet();
                handler.OnReceiverUpdate(site.Key, CreateOperationStatus(affectedOperations, ex));
            }
        }

        private static void UpdateEventReceivers(WebSiteWrapper web, WebAuditConfiguration config, Action<SPEventReceiverDefinitionCollection, IEnumerable<EventReceiverData>, Action<SPEventReceiverType, Exception>> updateEventReceiversAction, IEventReceiverChangeHandler handler)
        {
            // Null for the site set means no site-level receivers are built at web scope.
            var eventReceiversData = GetEventReceiversData(null, config.WebOperations, config.ListOperations, config.ItemOperations);
            
            try
            {
                updateEventReceiversAction(web.Get().EventReceivers, eventReceiversData, (data, ex) => OnWebSiteReceiverUpdate(web.Key, data, ex, handler));
            }
            catch (Exception ex)
            {
                var affectedOperations = eventReceiversData.SelectMany(i => GetReleatedAuditOperations(i.Type)).ConvertToHashSet();
                handler.OnReceiverUpdate(web.Key, CreateOperationStatus(affectedOperations, ex));
            }

        }

        private static void UpdateEventReceivers(ListWrapper list, ListAuditConfiguration config, Action<SPEventReceiverDefinitionCollection, IEnumerable<EventReceiverData>, Action<SPEventReceiverType, Exception>> updateEventReceiversAction, IEventReceiverChangeHandler handler)
        {
            // Only the list and item sets are read at list scope; site and web are passed as null.
            var eventReceiversData = GetEventReceiversData(null, null, config.ListOperations, config.ItemOperations);

            try
            {
                updateEventReceiversAction(list.Get().EventReceivers, eventReceiversData, (data, ex) => OnListReceiverUpdate(list.Key, data, ex, handler));
            }
            catch (Exception ex)
            {
                var affectedOperations = eventReceiversData.SelectMany(i => GetReleatedAuditOperations(i.Type)).ConvertToHashSet();
                handler.OnReceiverUpdate(list.Key, CreateOperationStatus(affectedOperations, ex));
            }

        }

        /// <summary>
        /// Maps one receiver type to the audit operations it serves and reports them as one status.
        /// For example, SiteDeleting maps to {SiteDeleted}.
        /// </summary>
        private static void OnSiteReceiverUpdate(SiteKey key, SPEventReceiverType type, Exception ex, IEventReceiverChangeHandler handler)
        {
            var affectedOperations = GetReleatedAuditOperations(type);

            handler.OnReceiverUpdate(key, CreateOperationStatus(affectedOperations, ex));
        }

        private static void OnWebSiteReceiverUpdate(WebSiteKey key, SPEventReceiverType type, Exception ex, IEventReceiverChangeHandler handler)
        {
            var affectedOperations = GetReleatedAuditOperations(type);

            handler.OnReceiverUpdate(key, CreateOperationStatus(affectedOperations, ex));
        }
        
        private static void OnListReceiverUpdate(ListKey key, SPEventReceiverType type, Exception ex, IEventReceiverChangeHandler handler)
        {
            var affectedOperations = GetReleatedAuditOperations(type);

            handler.OnReceiverUpdate(key, CreateOperationStatus(affectedOperations, ex));
        }

        /// <summary>
        /// A null exception means the operations succeeded. The type parameter is inferred from the
        /// set, which is HashSet&lt;AuditOperation&gt; in every call here.
        /// </summary>
        private static AuditOperationsStatus<TAuditOperation> CreateOperationStatus<TAuditOperation>(HashSet<TAuditOperation> operations, Exception ex)
        {
            return AuditOperationsStatus<TAuditOperation>.Create(operations, ex);
        }

        /// <summary>
        /// Appends one entry per distinct receiver type that the given operations need, all using
        /// the same receiver class.
        /// </summary>
        private static void AddEventReceiversData(List<EventReceiverData> list, Type receiverClass, HashSet<AuditOperation> operations)
        {
            var eventReceivers = GetEventReceiversDataImpl(receiverClass, operations);
            list.AddRange(eventReceivers);
        }

        private static IEnumerable<EventReceiverData> GetEventReceiversDataImpl(Type recieverClass, HashSet<AuditOperation> operations)
        {
            var usedOperations = new HashSet<SPEventReceiverType>();
            // The hash set merges the types of all operations, so ItemUpdated plus ItemDeleted
            // gives four entries: ItemUpdating, ItemUpdated, ItemDeleting and ItemDeleted. Shared
            // types are not repeated.
            operations.ForEach(i => usedOperations.AddRange(GetEventReceiverTypes(i)));

            // The projection is lazy; AddRange in AddEventReceiversData enumerates it into the
            // result list.
            return usedOperations.Select(i => new EventReceiverData
            {
                Class = recieverClass,
                Name = string.Empty,
                Type = i,
                Synchronization = SPEventReceiverSynchronization.Synchronous
            });
        }

        /// <summary>
        /// Entries are processed in list order, and a failure on one entry does not stop the rest.
        /// </summary>
        private static void AddEventReceiversCore(SPEventReceiverDefinitionCollection receiverDefinitions, IEnumerable<EventReceiverData> eventReceiversData, Action<SPEventReceiverType, Exception> handler)
        {
            foreach (var item in eventReceiversData)
            {
                AddEventReceiverCore(receiverDefinitions, item, handler);
            }
        }

        /// <summary>
        /// The definition points at the receiver type's assembly full name and class full name,
        /// which are the same values IsEventReceiverDefinitionEqual compares when deleting.
        /// </summary>
        private static void AddEventReceiverCore(SPEventReceiverDefinitionCollection receiverDefinitions, EventReceiverData data, Action<SPEventReceiverType, Exception> handler)
        {
            Exception exception = null;
            try
            {
                var eventReceiver = receiverDefinitions.Add();
                eventReceiver.Assembly = data.Class.Assembly.FullName;
                eventReceiver.Class = data.Class.FullName;
                eventReceiver.Type = data.Type;
                eventReceiver.Synchronization = data.Synchronization;

                eventReceiver.Update();
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // Called outside the try, so it runs exactly once per entry. An exception thrown by
            // the callback itself escapes to the catch in UpdateEventReceivers.
            handler(data.Type, exception);
        }

        /// <summary>
        /// Matches are collected in a first pass and deleted in a second, so the collection is not
        /// changed while it is being enumerated.
        /// </summary>
        private static void DeleteEventReceiversCore(SPEventReceiverDefinitionCollection receiverDefinitions, IEnumerable<EventReceiverData> data, Action<SPEventReceiverType, Exception> errorHandler)
        {
            var itemsToDelete = new List<SPEventReceiverDefinition>();
            foreach (SPEventReceiverDefinition item in receiverDefinitions)
            {
                // Every matching definition is selected, so duplicates registered by repeated adds
                // are all removed.
                if (data.Any(i => IsEventReceiverDefinitionEqual(item, i)))
                {
                    itemsToDelete.Add(item);
                }
            }
            
            // Each deletion reports its own result through the callback, and a failed delete does
            // not stop the remaining ones.
            itemsToDelete.ForEach(i => DeleteEventReceiverCore(i, errorHandler));
        }

        private static void DeleteEventReceiverCore(SPEventReceiverDefinition item, Action<SPEventReceiverType, Exception> handler)
        {
            Exception exception = null;
            try
            {
                item.Delete();
            }
            catch (Exception ex)
            {
                exception = ex;
            }

            // The type is read from the definition after the delete attempt and sent to the
            // callback along with the exception, or null on success.
            handler(item.Type, exception);
        }

        /// <summary>
        /// Name and Synchronization are not compared. Assembly and class names are matched
        /// case-insensitively, and the receiver type must be equal.
        /// </summary>
        private static bool IsEventReceiverDefinitionEqual(SPEventReceiverDefinition item, EventReceiverData data)
        {
            return string.Compare(item.Assembly, data.Class.Assembly.FullName, StringComparison.OrdinalIgnoreCase) == 0 &&
                           string.Compare(item.Class, data.Class.FullName, StringComparison.OrdinalIgnoreCase) == 0 &&
                           item.Type == data.Type;
        }

        /// <summary>
        /// Before-and-after pairs such as ItemUpdating and ItemUpdated are registered together for
        /// one operation. Every receiver type appears under exactly one operation in this table.
        /// </summary>
        private static IDictionary<AuditOperation, HashSet<SPEventReceiverType>> GetAuditOperationsMap()
        {
            return new Dictionary<AuditOperation, HashSet<SPEventReceiverType>>
                {
                    [AuditOperation.SiteDeleted] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.SiteDeleting,
                            SPEventReceiverType.SiteDeleted
                        },
                    [AuditOperation.WebAdding] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.WebAdding
                        },
                    [AuditOperation.WebProvisioned] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.WebProvisioned
                        },
                    [AuditOperation.WebDeleted] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.WebDeleting,
                            SPEventReceiverType.WebDeleted
                        },
                    [AuditOperation.WebMoved] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.WebMoved
                        },
                    [AuditOperation.ListAdded] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ListAdded
                        },
                    [AuditOperation.ListDeleted] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ListDeleting,
                            SPEventReceiverType.ListDeleted
                        },
                    [AuditOperation.ItemAdded] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemAdded
                        },
                    [AuditOperation.ItemUpdated] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemUpdating,
                            SPEventReceiverType.ItemUpdated
                        },
                    [AuditOperation.ItemDeleted] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemDeleting,
                            SPEventReceiverType.ItemDeleted
                        },
                    [AuditOperation.ItemAttachmentAdded] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemAttachmentAdded
                        },
                    [AuditOperation.ItemAttachmentDeleted] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemAttachmentDeleted
                        },
                    [AuditOperation.ItemCheckedIn] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemCheckedIn
                        },
                    [AuditOperation.ItemCheckedOut] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemCheckedOut
                        },
                    [AuditOperation.ItemFileConverted] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemFileConverted
                        },
                    [AuditOperation.ItemFileMoved] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemFileMoved
                        },
                    [AuditOperation.ItemUncheckedOut] = new HashSet<SPEventReceiverType>
                        {
                            SPEventReceiverType.ItemUncheckedOut
                        },
                };
        }

        /// <summary>
        /// Inverts the operation-to-types table. Since each type occurs once in the source, each
        /// resulting set holds a single operation; for example, ListDeleting maps to {ListDeleted}.
        /// </summary>
        private static IDictionary<SPEventReceiverType, HashSet<AuditOperation>> GetEventReceiverTypeMap(IDictionary<AuditOperation, HashSet<SPEventReceiverType>> source)
        {
            var result = new Dictionary<SPEventReceiverType, HashSet<AuditOperation>>();

            foreach (var item in source)
            {
                foreach (var updateType in item.Value)
                {
                    HashSet<AuditOperation> operations = null;
                    if (!result.TryGetValue(updateType, out operations))
                    {
                        operations = new HashSet<AuditOperation>();
                        result.Add(updateType, operations);
                    }

                    operations?.Add(item.Key);
                }
            }

            return result;
        }

        /// <summary>
        /// Produces entries in the order site, web, list, item, and a null set adds nothing. If all
        /// sets are null, the result is empty and the add or delete routine does nothing.
        /// </summary>
        private static IEnumerable<EventReceiverData> GetEventReceiversData(HashSet<SiteAuditOperation> siteOperations, HashSet<WebAuditOperation> webOperations, HashSet<ListAuditOperation> listOperations, HashSet<ItemAuditOperation> itemOperations)
        {
            var result = new List<EventReceiverData>();

            if (siteOperations != null)
            {
                // Site operations are registered with the same receiver class as web operations.
                AddEventReceiversData(result, GetWebEventReceiverClass(), siteOperations.Select(i => GetAuditOperation(i)).ConvertToHashSet());
            }

            if (webOperations != null)
            {
                AddEventReceiversData(result, GetWebEventReceiverClass(), webOperations.Select(i => GetAuditOperation(i)).ConvertToHashSet());
            }

            if (listOperations != null)
            {
                AddEventReceiversData(result, GetListEventReceiverClass(), listOperations.Select(i => GetAuditOperation(i)).ConvertToHashSet());
            }

            if (itemOperations!= null)
            {
                AddEventReceiversData(result, GetItemEventReceiverClass(), itemOperations.Select(i => GetAuditOperation(i)).ConvertToHashSet());
            }

            return result;
        }

        private static Type GetWebEventReceiverClass()
        {
            return typeof (WebEventReceiver);
        }

        private static Type GetListEventReceiverClass()
        {
            return typeof(ListEventReceiver);
        }

        private static Type GetItemEventReceiverClass()
        {
            return typeof(ItemEventReceiver);
        }

        /// <summary>
        /// Looks up the receiver types for one operation in the static table built by
        /// GetAuditOperationsMap.
        /// </summary>
        private static HashSet<SPEventReceiverType> GetEventReceiverTypes(AuditOperation operation)
        {
            return auditOperationsMap.GetKeyValue(operation, "Invalid audit operation.");
        }

        /// <summary>
        /// Looks up the operations for a receiver type in the inverted map, which is used to label
        /// results reported to the handler.
        /// </summary>
        private static HashSet<AuditOperation> GetReleatedAuditOperations(SPEventReceiverType type)
        {
            return eventReceiverTypeMap.GetKeyValue(type, "Invalid event receiver type.");
        }

        /// <summary>
        /// The four overloads let each operation set's Select pick the conversion matching its
        /// element type.
        /// </summary>
        private static AuditOperation GetAuditOperation(WebAuditOperation operation)
        {
            return operation.GetNativeOperation();
        }

        private static AuditOperation GetAuditOperation(SiteAuditOperation operation)
        {
            return operation.GetNativeOperation();
        }

        private static AuditOperation GetAuditOperation(ListAuditOperation operation)
        {
            return operation.GetNativeOperation();
        }

        private static AuditOperation GetAuditOperation(ItemAuditOperation operation)
        {
            return operation.GetNativeOperation();
        }

        /// <summary>
        /// Static initializers run in declaration order, so this map must come first. If the two
        /// fields were swapped, GetEventReceiverTypeMap would receive null and fail on its foreach.
        /// </summary>
        private static readonly IDictionary<AuditOperation, HashSet<SPEventReceiverType>> auditOperationsMap = GetAuditOperationsMap();
        private static readonly IDictionary<SPEventReceiverType, HashSet<AuditOperation>> eventReceiverTypeMap = GetEventReceiverTypeMap(auditOperationsMap);
    }
}

/*
 * Turns one captured change element into activity records for the audit archive. Build first moves
 * any Logon detail out of the change's detail list into its property table. It then emits one
 * record with an empty account when nobody is listed as changing the object, or otherwise one
 * record per listed account through BuildUpWithAccountInfo, all sharing one correlation id.
 * MakeDetails sorts each property detail into unchanged, changed, dynamic or multi-valued entries.
 * The server, item value, snapshot time, object ids and name given to the constructor are copied
 * onto every record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;
using PrivaLio;
using PrivaLio.DataBase;
using PrivaLio.DataBase.CRVM;
using Account = Ellavan.Common.AuditCore.AuditArchive.Models.Account;
using NetworkInfo = Ellavan.Common.AuditCore.AuditArchive.Models.NetworkInfo;

namespace Ellavan.Vma.ChangeProcessing
{
    public class ActivityRecordBuilder
    {
        private readonly string _server;
        private readonly string _itemValue;
        /// <summary>
        /// Passed to every ActivityRecord constructor, and also used as the record Time whenever
        /// the change carries no usable time of its own.
        /// </summary>
        private readonly DateTime _snapshotTime;
        private readonly Guid _managedObject;
        private readonly Guid _auditSystem;

        private readonly string _managedObjectName;

        public ActivityRecordBuilder(
            string server,
            string itemValue,
            DateTime snapshotTime,
            Guid managedObject,
            Guid auditSystem, string managedObjectName)
        {
            _server = server;
            _itemValue = itemValue;
            _snapshotTime = snapshotTime;
            _managedObject = managedObject;
            _auditSystem = auditSystem;
            _managedObjectName = managedObjectName;
        }

        public IEnumerable<ActivityRecord> Build(CRVMChangeElem change)
        {
            var result = new List<ActivityRecord>();

            // SingleOrDefault throws if the detail list holds more than one Logon entry; a missing
            // entry gives null and skips the move.
            var loginProp = change.arrDetails
                .OfType<CRVMChangeDetails>()
                .SingleOrDefault(o => o.strPropName == ("Logon"));
            if (loginProp != null)
            {
                // Removing the detail before MakeDetails runs keeps the workstation out of the
                // property lists, and BuildUpWithAccountInfo later reads it back from PropsTbl.
                // This changes the caller's change object.
                change.arrDetails.Remove(loginProp);
                change.PropsTbl["Logon"] = loginProp.strNewVal;
            }
            // An object type of UNKNOWN is reported as a security group.
            if (change.strObjectType == "UNKNOWN")
                change.strObjectType = ADObjectTypes.SecurityGroup;
            // With no accounts recorded, a single record is produced with an empty account name
            // and its own new correlation id.
            if (change.hWhoChanged.Count == 0)
            {
                // A WhenChanged that is empty or "0" means no change time was captured, so the
                // snapshot time is used instead of change.when.
                var record = new ActivityRecord(_auditSystem, _managedObject, (int)change.ctChangeType, _snapshotTime)
                {
                    ObjectType = change.strObjectType,
                    ObjectPath = Utils.UnescapeValue(change.strObjectPath),
                    Details = MakeDetails(change),
                    Where = _server,
                    Account = new Account { Name = string.Empty },
                    Time = string.IsNullOrEmpty(change.WhenChanged) || change.WhenChanged.Equals("0")
                        ? _snapshotTime : change.when,
                    CorrelationId = Guid.NewGuid(),
                    ManagedObjectName = _managedObjectName,
                    AuditItemValue = _itemValue,
                    AuditItemType = CommonConfigStorePaths.ScopeItemNodeType
                };

                result.Add(record);
            }
            else
            {
                result.AddRange(BuildUpWithAccountInfo(change));
            }

            return result;
        }

        /// <summary>
        /// All four lists are created and attached even when they stay empty, so the returned
        /// details never hold null collections. Empty and null old or new values both count as
        /// absent, which gives eight cases from the multi flag and which sides are present.
        /// </summary>
        static RecordDetails MakeDetails(CRVMChangeElem change)
        {
            var details = new RecordDetails();
            var mChanges = new List<PropertyMultipleChange>();
            var nvProps = new List<PropertyNameValue>();
            var changes = new List<PropertyChange>();
            var dynChanges = new List<DynamicPropertyChange>();
            details.MultipleChanges = mChanges;
            details.Changes = changes;
            details.NameValueProperties = nvProps;
            details.DynamicChanges = dynChanges;

            foreach (CRVMChangeDetails chg in change.arrDetails)
            {
                string old = !String.IsNullOrEmpty(chg.strOldVal) ? Utils.UnescapeValue(chg.strOldVal) : null;
                string val = !String.IsNullOrEmpty(chg.strNewVal) ? Utils.UnescapeValue(chg.strNewVal) : null;

                // Null or empty names are passed through as they are; any other name is unescaped.
                string prop = String.IsNullOrEmpty(chg.strPropName) ? chg.strPropName : AD_Utils.UnescapeString(chg.strPropName);
                string internalProp = String.IsNullOrEmpty(chg.strPropNameVMWare) ? chg.strPropNameVMWare : AD_Utils.UnescapeString(chg.strPropNameVMWare);

                // Single-valued detail with both sides present: identical text (ordinal,
                // case-sensitive) is kept as a plain name and value. For example, old "A" and new
                // "A" give a name/value entry, while old "A" and new "a" give a change.
                if ((!chg.bMulti) && old != null && val != null)
                {
                    if (old.Equals(val, StringComparison.Ordinal))
                    {
                        nvProps.Add(new PropertyNameValue
                        {
                            Name = prop,
                            InternalName = internalProp,
                            Value = old,
                        });
                    }
                    else
                    {
                        changes.Add(new PropertyChange
                        {
                            Name = prop,
                            InternalName = internalProp,
                            OldValue = old,
                            NewValue = val,
                        });
                    }
                }
                else if ((!chg.bMulti) && old == null && val == null) {
                  // Neither side present: it is still recorded as a change, carrying only the
                  // names.
                  changes.Add(new PropertyChange
                  {
                    Name = prop,
                    InternalName = internalProp,
                  });
                }
                else if ((!chg.bMulti) && old == null && val != null) {
                  // Only one side present: it is recorded as a dynamic change holding just that
                  // side, either a value appearing or one disappearing.
                  dynChanges.Add(new DynamicPropertyChange
                  {
                    Name = prop,
                    InternalName = internalProp,
                    NewValue = val,
                  });
                }
                else if ((!chg.bMulti) && old != null && val == null) {
                  dynChanges.Add(new DynamicPropertyChange
                  {
                    Name = prop,
                    InternalName = internalProp,
                    OldValue = old,
                  });
                } else if (chg.bMulti && old != null && val != null)
                {
                    // Multi-valued details always go to the multiple-change list, with the new
                    // text as added values and the old text as removed values; absent sides are
                    // left unset.
                    mChanges.Add(new PropertyMultipleChange
                    {
                        Name = prop,
                        InternalName = internalProp,
                        AddedValues = val,
                        RemovedValues = old,
                    });
                }
                else if (chg.bMulti && old == null && val == null)
                {
                    mChanges.Add(new PropertyMultipleChange
                    {
                        Name = prop,
                        InternalName = internalProp,
                    });
                }
                else if (chg.bMulti && old == null && val != null) {
                  mChanges.Add(new PropertyMultipleChange
                  {
                    Name = prop,
                    InternalName = internalProp,
                    AddedValues = val,
                  });
                }
                else if (chg.bMulti && old != null && val == null) {
                  mChanges.Add(new PropertyMultipleChange
                  {
                    Name = prop,
                    InternalName = internalProp,
                    RemovedValues = old,
                  });
                }
            }

            return details;
        }

        /// <summary>
        /// One correlation id is shared by every record of this change so they can be grouped. Each
        /// record gets its own MakeDetails result, so records share no detail lists.
        /// </summary>
        private IEnumerable<ActivityRecord> BuildUpWithAccountInfo(CRVMChangeElem change)
        {
            var records = new List<ActivityRecord>();
            var correlationId = Guid.NewGuid();
            foreach (DictionaryEntry entry in change.hWhoChanged)
            {
                // Each key of hWhoChanged is taken as the account name. Its value becomes the
                // record time only if it is a DateTime; otherwise the snapshot time is used.
                var accountChange = new ActivityRecord(_auditSystem, _managedObject, (int)change.ctChangeType, _snapshotTime)
                {
                    ObjectType = change.strObjectType,
                    ObjectPath = Utils.UnescapeValue(change.strObjectPath),
                    Details = MakeDetails(change),
                    Where = _server,
                    Account = new Account { Name = (string)entry.Key },
                    Time = entry.Value is DateTime time ? time : _snapshotTime,
                    CorrelationId = correlationId,
                    ManagedObjectName = _managedObjectName,
                    AuditItemValue = _itemValue,
                    AuditItemType = CommonConfigStorePaths.ScopeItemNodeType
                };
                // For group changes whose path contains a backslash, Where becomes the server's
                // first label with its dot plus the path's last segment, and the object path is
                // cleared. For example, server "dc1.corp.local" and path "CORP\Admins" give
                // "dc1.Admins". A server with no dot leaves the match empty, so only "Admins"
                // remains.
                if (change.ctChangeType is ChangeType.GroupChanged or ChangeType.GroupMembershipChanged)
                {
                    if (change.strObjectPath.Split('\\').Length > 1)
                    {
                        accountChange.Where = Regex.Match(_server, @"^(.*?)\.").Groups[0] + change.strObjectPath.Split('\\').Last() ;
                        accountChange.ObjectPath = "";
                    }
                }
                // The Logon value stored by Build supplies the workstation. When that value is
                // absent or is not a non-empty string, no network info is attached.
                var workStation = change.PropsTbl["Logon"] as string;
                if (!string.IsNullOrEmpty(workStation))
                {
                    accountChange.NetworkInfoItems = new[] { new NetworkInfo() { Workstation = workStation } };
                }
                records.Add(accountChange);
            }

            return records;
        }
    }
}

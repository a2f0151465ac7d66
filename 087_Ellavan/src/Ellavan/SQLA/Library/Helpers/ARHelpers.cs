/*
 * Turns one SQLChange and its detail rows into the audit archive's record types. GetActivityRecord
 * builds the top-level record from the change, its server and time, and a details object.
 * GetDetail is the usual source of that details object: it sorts each SQLChangeDetail into a
 * multi-value change, a single-value change or a name change. It also returns a second, filtered
 * copy that keeps only the rows found in the read-only list. GetWhen picks the record's timestamp,
 * falling back to a caller-supplied time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Ellavan.Common.AuditCore.AuditArchive.Interfaces;
using Ellavan.Common.AuditCore.AuditArchive.Models;
using Ellavan.SQLA.Common.ScopeProvider;
using Ellavan.SQLA.Common.Utils;
using Ellavan.SQLA.Library.Common;
using AD_Utils = PrivaLio.AD_Utils;

namespace Ellavan.SQLA.Library.Helpers
{
  public static class ARHelpers
  {
    /// <summary>
    /// itemInfo must not be null. Its name and type description become the audited item fields.
    /// </summary>
    public static IReadOnlyActivityRecord GetActivityRecord(
      SQLChange change,
      string serverName,
      DateTime time,
      IReadOnlyRecordDetails details,
      Guid moGuid,
      string managedObjectName,
      IItemInfo itemInfo)
    {
      // A fresh correlation id is made on each call, so two records built from the same change do
      // not share one.
      Guid guid = Guid.NewGuid();
      DateTime when = GetWhen(change, time);
      // The first argument is a fixed GUID literal. The change type enum is stored as its integer
      // value.
      return new ActivityRecord(new Guid("805728B5-DB31-4053-A049-4B97385BD008"), moGuid, (int) change.ctChangeType, when)
      {
        ObjectType = GetObjectType(change),
        ObjectPath = GetObjectPath(change),
        Where = serverName,
        Account = GetAccount(change),
        Details = details,
        NetworkInfoItems = (IEnumerable<NetworkInfo>) GetNetworkInfo(change),
        CorrelationId = guid,
        ManagedObjectName = managedObjectName,
        AuditItemValue = itemInfo.Name,
        AuditItemType = itemInfo.ItemTypeDescription
      };
    }

    /// <summary>
    /// Returns null, not an empty list, when the change has no workstation. The record's
    /// NetworkInfoItems is then null.
    /// </summary>
    private static List<NetworkInfo> GetNetworkInfo(SQLChange x)
    {
      List<NetworkInfo> networkInfoList = null;
      if (!string.IsNullOrEmpty(x.Workstation))
        networkInfoList = new List<NetworkInfo>()
        {
          new NetworkInfo(){Workstation = x.Workstation}
        };
      return networkInfoList;
    }

    /// <summary>
    /// A null ChangedBy gives an Account with an empty name rather than no account.
    /// </summary>
    private static Account GetAccount(SQLChange x)
    {
      string accountName = string.Empty;
      if (x.ChangedBy != null)
        accountName = x.ChangedBy;
      return new Account()
      {
        Name = accountName
      };
    }

    private static string GetObjectType(SQLChange x)
    {
      string objectType = string.Empty;
      if (x.strObjectType != null)
        objectType = x.strObjectType;
      return objectType;
    }

    /// <summary>
    /// Drops everything up to and including the first colon, so "a:b:c" becomes "b:c". The trimmed
    /// path is also written back into the passed change.
    /// </summary>
    private static string GetObjectPath(SQLChange x)
    {
      string objectPath = string.Empty;
      if (x.strObjectPath != null)
      {
        int num = x.strObjectPath.IndexOf(':');
        if (num > -1)
          x.strObjectPath = x.strObjectPath.Substring(num + 1);
        objectPath = x.strObjectPath;
      }
      return objectPath;
    }

    /// <summary>
    /// Uses change.when unless it is DateTime.MinValue. Otherwise it parses WhenChanged. If that
    /// string is empty or fails to parse, the supplied time is used.
    /// </summary>
    public static DateTime GetWhen(SQLChange change, DateTime time)
    {
      DateTime utc = change.when;
      if (utc == DateTime.MinValue)
      {
        if (!string.IsNullOrEmpty(change.WhenChanged))
        {
          try
          {
            // SpecifyKind only labels the parsed value as UTC and does not shift it. A parsed
            // 10:00 stays 10:00.
            utc = DateTime.SpecifyKind(Repository_Utils.ParseDateTime(change.WhenChanged), DateTimeKind.Utc);
          }
          catch
          {
            utc = time;
          }
        }
        else
          utc = time;
      }
      return utc;
    }

    /// <summary>
    /// Builds two RecordDetails. The returned one holds every detail. The out result holds only
    /// details that readOnlydetails contains, matched with ArrayList.Contains (Equals). Both share
    /// the same item instances.
    /// </summary>
    public static IReadOnlyRecordDetails GetDetail(
      IEnumerable details,
      ArrayList readOnlydetails,
      out RecordDetails result,
      SQLChange change,
      IItemInfo itemInfo)
    {
      result = new RecordDetails();
      List<PropertyMultipleChange> readOnlyMultipleChanges = new List<PropertyMultipleChange>();
      List<PropertyChange> readOnlyChanges = new List<PropertyChange>();
      List<PropertyValue> readOnlyProperties = new List<PropertyValue>();
      List<PropertyNameChange> readOnlyNameChanges = new List<PropertyNameChange>();
      List<PropertyNameValue> readOnlyNameValues = new List<PropertyNameValue>();
      result.Changes = (IEnumerable<PropertyChange>) readOnlyChanges;
      result.MultipleChanges = (IEnumerable<PropertyMultipleChange>) readOnlyMultipleChanges;
      result.Properties = (IEnumerable<PropertyValue>) readOnlyProperties;
      result.NameChanges = (IEnumerable<PropertyNameChange>) readOnlyNameChanges;
      result.NameValueProperties = (IEnumerable<PropertyNameValue>) readOnlyNameValues;
      // These lists are attached before being filled, so entries added later in the loop show
      // through the record's properties.
      RecordDetails recordDetails1 = new RecordDetails();
      List<PropertyMultipleChange> multipleChanges = new List<PropertyMultipleChange>();
      List<PropertyChange> changes = new List<PropertyChange>();
      List<PropertyValue> properties = new List<PropertyValue>();
      List<PropertyNameChange> nameChanges = new List<PropertyNameChange>();
      List<PropertyNameValue> nameValues = new List<PropertyNameValue>();
      recordDetails1.MultipleChanges = (IEnumerable<PropertyMultipleChange>) multipleChanges;
      recordDetails1.Changes = (IEnumerable<PropertyChange>) changes;
      recordDetails1.Properties = (IEnumerable<PropertyValue>) properties;
      recordDetails1.NameChanges = (IEnumerable<PropertyNameChange>) nameChanges;
      recordDetails1.NameValueProperties = (IEnumerable<PropertyNameValue>) nameValues;
      ChangeType ctChangeType = change.ctChangeType;
      // The application name and the availability group name go into both outputs, whatever
      // readOnlydetails holds.
      if (change.ApplicationName != null)
      {
        PropertyNameValue related = CreateRelated(change.ApplicationName);
        nameValues.Add(related);
        readOnlyNameValues.Add(related);
      }
      if (itemInfo.ItemType == ItemType.AvailabilityGroup)
      {
        PropertyNameValue related = CreateRelatedRealName(itemInfo.AgName);
        nameValues.Add(related);
        readOnlyNameValues.Add(related);
      }
      // Each item of details is cast to SQLChangeDetail, so any other element type throws
      // InvalidCastException.
      foreach (SQLChangeDetail sqlChangeDetail in details)
      {
        if (sqlChangeDetail.bMulti)
        {
          PropertyMultipleChange propertyMultipleChange = new PropertyMultipleChange()
          {
            RemovedValues = sqlChangeDetail.bOldEmpty || string.IsNullOrEmpty(sqlChangeDetail.strOldVal) ? (string) null : AD_Utils.UnescapeString(sqlChangeDetail.strOldVal),
            AddedValues = sqlChangeDetail.bNewEmpty || string.IsNullOrEmpty(sqlChangeDetail.strNewVal) ? (string) null : AD_Utils.UnescapeString(sqlChangeDetail.strNewVal),
            Name = sqlChangeDetail.strPropName,
            InternalName = sqlChangeDetail.strPropName
          };
          if (readOnlydetails.Contains((object) sqlChangeDetail))
            readOnlyMultipleChanges.Add(propertyMultipleChange);
          multipleChanges.Add(propertyMultipleChange);
        }
        else if (sqlChangeDetail.ReportChangeType == ReportChangeType.Is)
        {
          // For an add the old value is null, and for a remove the new value is null. Only the
          // other side is unescaped.
          if (ctChangeType == ChangeType.ctAdd || ctChangeType == ChangeType.ctRemove)
          {
            PropertyChange propertyChange = new PropertyChange()
            {
              OldValue = ctChangeType == ChangeType.ctAdd ? (string) null : AD_Utils.UnescapeString(sqlChangeDetail.strOldVal),
              NewValue = ctChangeType == ChangeType.ctRemove ? (string) null : AD_Utils.UnescapeString(sqlChangeDetail.strNewVal),
              Name = sqlChangeDetail.strPropName,
              InternalName = sqlChangeDetail.strPropName
            };
            if (readOnlydetails.Contains((object) sqlChangeDetail))
              readOnlyChanges.Add(propertyChange);
            changes.Add(propertyChange);
          }
          else
          {
            // Other change types record the property and its value as one name. For strPropName
            // "Owner", strNewVal "" and strOldVal "dbo", the name is "Owner dbo". The value is not
            // unescaped here.
            PropertyNameChange propertyNameChange = new PropertyNameChange()
            {
              Name = string.Format("{0} {1}", (object) sqlChangeDetail.strPropName, (object) (string.IsNullOrEmpty(sqlChangeDetail.strNewVal) ? sqlChangeDetail.strOldVal : sqlChangeDetail.strNewVal)),
              InternalName = string.Format("{0} {1}", (object) sqlChangeDetail.strPropName, (object) (string.IsNullOrEmpty(sqlChangeDetail.strNewVal) ? sqlChangeDetail.strOldVal : sqlChangeDetail.strNewVal))
            };
            if (readOnlydetails.Contains((object) sqlChangeDetail))
              readOnlyNameChanges.Add(propertyNameChange);
            nameChanges.Add(propertyNameChange);
          }
        }
        else
        {
          // A null value stays null. A value flagged empty, or an empty string, becomes
          // string.Empty. Anything else is unescaped. This keeps "no value" apart from "empty
          // value".
          PropertyChange propertyChange = new PropertyChange()
          {
            OldValue = sqlChangeDetail.strOldVal == null ? (string) null : (sqlChangeDetail.bOldEmpty || sqlChangeDetail.strOldVal.Equals(string.Empty) ? string.Empty : AD_Utils.UnescapeString(sqlChangeDetail.strOldVal)),
            NewValue = sqlChangeDetail.strNewVal == null ? (string) null : (sqlChangeDetail.bNewEmpty || sqlChangeDetail.strNewVal.Equals(string.Empty) ? string.Empty : AD_Utils.UnescapeString(sqlChangeDetail.strNewVal)),
            Name = sqlChangeDetail.strPropName,
            InternalName = sqlChangeDetail.strPropName
          };
          if (readOnlydetails.Contains((object) sqlChangeDetail))
            readOnlyChanges.Add(propertyChange);
          changes.Add(propertyChange);
        }
      }
      return (IReadOnlyRecordDetails) recordDetails1;
    }

    /// <summary>
    /// Makes a RelatedTo entry holding the given application name.
    /// </summary>
    private static PropertyNameValue CreateRelated(string x)
    {
      PropertyNameValue propertyNameValue1 = new PropertyNameValue()
      {
        Name = "RelatedTo",
        InternalName = "RelatedTo"
      };
      PropertyNameValue propertyNameValue2 = propertyNameValue1;
      string str = x;
      propertyNameValue2.Value = str;
      return propertyNameValue1;
    }

    /// <summary>
    /// Makes a RealName entry holding the availability group name.
    /// </summary>
    private static PropertyNameValue CreateRelatedRealName(string x)
    {
      PropertyNameValue propertyNameValue1 = new PropertyNameValue()
      {
        Name = "RealName",
        InternalName = "RealName"
      };
      PropertyNameValue propertyNameValue2 = propertyNameValue1;
      string str = x;
      propertyNameValue2.Value = str;
      return propertyNameValue1;
    }
  }
}

/*
 * Turns a comparison of an old and a new farm snapshot into SnapshotChange records for the farm,
 * its features and its solutions. GetChanges reports a non-comparable farm pair to the error
 * handler and yields nothing. Otherwise it passes the pair to the shared SnapshotChangeHelper with
 * callbacks that fill object properties and change details and return sub-item changes. Feature
 * and solution lists are sorted by Guid id and diffed into per-item pairs; non-comparable pairs
 * are reported, and the rest go back through the helper with their own callbacks. A detail entry
 * is added only where an old and a new value differ.
 */
using Ellavan.SharePoint.Audit.Services.Interfaces;
using Ellavan.Spa.Common;
using Ellavan.Spa.Common.Data;
using Ellavan.Spa.Common.Data.Snapshot;
using System;
using System.Collections.Generic;
using System.Linq;
using Ellavan.Spa.Core.Properties;

namespace Ellavan.Spa.Core.Audit.Snapshot
{
	internal class FarmChangeBuilder
	{
		/// <summary>
		/// Used as the farm record's object url, as the parent url of every record, and as the
		/// CentralAdministration property value.
		/// </summary>
		private readonly string _farmUrl;
		/// <summary>
		/// A single helper, built with the modification time, produces the farm, feature and
		/// solution records alike.
		/// </summary>
		private readonly SnapshotChangeHelper _builder;
		private readonly IFormatProvider _cultureFormatProvider;
		/// <summary>
		/// Receives each farm, feature or solution pair that fails IsComparable; such pairs produce
		/// no records.
		/// </summary>
		private readonly ICompareFarmItemErrorHandler _compareItemErrorHandler;

		public FarmChangeBuilder(string farmUrl, DateTime modificationTime, IFormatProvider cultureFormatProvider, ICompareFarmItemErrorHandler compareItemErrorHandler)
		{
			_farmUrl = farmUrl;
			_cultureFormatProvider = cultureFormatProvider;
			_builder = new SnapshotChangeHelper(modificationTime);
			_compareItemErrorHandler = compareItemErrorHandler;
		}

		/// <summary>
		/// An iterator, so the comparability check and the error handler call run only when the
		/// result is enumerated, not when the method is called.
		/// </summary>
		public IEnumerable<SnapshotChange> GetChanges(ChangeItem<FarmData> change)
		{
			if (!change.IsComparable())
			{
				_compareItemErrorHandler.OnCompareError(change);
				yield break;
			}

			// The farm url is both object url and parent url; the callback fills the farm record
			// and returns feature and solution changes, and no second callback is given.
			foreach (SnapshotChange snapshotChange in _builder.GetChanges(change, ObjectType.Farm, _farmUrl, _farmUrl, GetChanges, null))
			{
				// Overwrites Url on every record this enumeration yields.
				snapshotChange.Url = _farmUrl;
				yield return snapshotChange;
			}
		}


		private IEnumerable<SnapshotChange> GetChanges(SnapshotChange snapshotChange, ChangeItem<FarmData> change)
		{
			FillModel(snapshotChange);
			FillAdditionalItems(snapshotChange, change);

			return GetSubItemsChanges(change);
		}

		/// <summary>
		/// Features are diffed before solutions, and both results are collected into a list at
		/// once.
		/// </summary>
		private IEnumerable<SnapshotChange> GetSubItemsChanges(ChangeItem<FarmData> change)
		{
			var snapshotChanges = new List<SnapshotChange>();

			snapshotChanges.AddRange(GetFeaturesChanges(change));
			snapshotChanges.AddRange(GetSolutionChanges(change));

			return snapshotChanges;
		}

		/// <summary>
		/// Both feature lists are ordered by their ObjectIdentifier Id, and the key comparer
		/// matches old and new items on that same Id.
		/// </summary>
		private IEnumerable<SnapshotChange> GetFeaturesChanges(ChangeItem<FarmData> change)
		{
			var farmDataOld = change.OldValue;
			var farmDataNew = change.NewValue;
			var changes = SortedCollectionUtils.GetDifference(
				farmDataOld.Features.OrderBy(x => ((ObjectIdentifier)x).Id),
				farmDataNew.Features.OrderBy(x => ((ObjectIdentifier)x).Id),
				new KeyEqualityComparer<FeatureData, Guid>(x => ((ObjectIdentifier)x).Id),
				CancellationToken.None);

			// Non-comparable pairs go to the error handler and are left out of the result below.
			changes.Where(x => !x.IsComparable()).ForEach(_compareItemErrorHandler.OnCompareError);

			return changes
				.Where(x => x.IsComparable())
				.SelectMany(featureChange => GetFeaturesChanges(featureChange));
		}

		private IEnumerable<SnapshotChange> GetSolutionChanges(ChangeItem<FarmData> change)
		{
			var farmDataOld = change.OldValue;
			var farmDataNew = change.NewValue;
			var changes = SortedCollectionUtils.GetDifference(
				farmDataOld.Solutions.OrderBy(x => ((ObjectIdentifier)x).Id),
				farmDataNew.Solutions.OrderBy(x => ((ObjectIdentifier)x).Id),
				new KeyEqualityComparer<SolutionData, Guid>(x => ((ObjectIdentifier)x).Id),
				CancellationToken.None);
			changes.Where(x => !x.IsComparable()).ForEach(_compareItemErrorHandler.OnCompareError);
			
			// Each solution record is keyed by the solution name, with FillSolutionModel and
			// FillSolutionAdditionalItems as its callbacks.
			var result = changes
				.Where(x => x.IsComparable())
				.SelectMany(solutionChange => _builder.GetChanges(
					solutionChange,
					ObjectType.Solution,
					GetSolutionUrl(solutionChange),
					_farmUrl,
					FillSolutionModel,
					FillSolutionAdditionalItems));

			return result;
		}


		/// <summary>
		/// Adds the CentralAdministration property with the farm url; farm, feature and solution
		/// records all get it.
		/// </summary>
		private void FillModel(SnapshotChange snapshotChange)
		{
			SnapshotExtensions.Add(snapshotChange.ObjectProperties, CommonItems.CentralAdministration, _farmUrl);
		}

		/// <summary>
		/// Compares version, config database name and server, and the farm account SID, adding a
		/// detail with old and new values for each difference.
		/// </summary>
		private void FillAdditionalItems(SnapshotChange snapshotChange, ChangeItem<FarmData> change)
		{
			var farmDataOld = change.OldValue;
			var farmDataNew = change.NewValue;

			if (!farmDataOld.Version.Equals(farmDataNew.Version))
			{
				DetailsChangeHelper.Add(snapshotChange.Details, Resources.CFFarmVersion, Resources.CFFarmVersion, farmDataOld.Version.ToString(), farmDataNew.Version.ToString());
			}
			if (!farmDataOld.ConfigDatabase.Database.Equals(farmDataNew.ConfigDatabase.Database))
			{
				DetailsChangeHelper.Add(snapshotChange.Details, Resources.CFFarmConfigurationDatabaseDisplayName, Resources.CFFarmConfigurationDatabaseDatabaseDisplayName, farmDataOld.ConfigDatabase.Database, farmDataNew.ConfigDatabase.Database);
			}
			if (!farmDataOld.ConfigDatabase.Server.Equals(farmDataNew.ConfigDatabase.Server))
			{
				DetailsChangeHelper.Add(snapshotChange.Details, Resources.CFFarmConfigurationDatabaseDisplayName, Resources.CFFarmConfigurationDatabaseServerDisplayName, farmDataOld.ConfigDatabase.Server, farmDataNew.ConfigDatabase.Server);
			}
			// Only checked when both snapshots have a farm account, so an account present on one
			// side only adds no detail.
			if (farmDataOld.FarmAccount != null && farmDataNew.FarmAccount != null)
			{
				// Compared by SID but shown by Name, so a renamed account with an unchanged SID
				// adds no detail.
				if (!farmDataOld.FarmAccount.Sid.Equals(farmDataNew.FarmAccount.Sid))
				{
					DetailsChangeHelper.Add(snapshotChange.Details, Resources.CFFarmFarmAccountDisplayName, Resources.CFFarmFarmAccount, farmDataOld.FarmAccount.Name, farmDataNew.FarmAccount.Name);
				}
			}

			GetManagedAccountsDetails(snapshotChange.Details, change);
			GetServiceDetails(snapshotChange, change);
		}

		/// <summary>
		/// Services are paired by Id, and only their account changes become details.
		/// </summary>
		private void GetServiceDetails(SnapshotChange snapshotChange, ChangeItem<FarmData> change)
		{
			var farmDataOld = change.OldValue;
			var farmDataNew = change.NewValue;
			var changes = SortedCollectionUtils.GetDifference(
				farmDataOld.Services.OrderBy(x => x.Id),
				farmDataNew.Services.OrderBy(x => x.Id),
				new KeyEqualityComparer<ServiceData, Guid>(x => x.Id),
				CancellationToken.None);

			GetSolutionAccountDetails(snapshotChange.Details, changes);
		}


		private static void GetManagedAccountsDetails(ICollection<ChangeDetail> details, ChangeItem<FarmData> change)
		{
			// The identity selector passes each managed account entry to DetailsChangeHelper
			// unchanged.
			DetailsChangeHelper.Add(details, change.OldValue.ManagedAccounts, change.NewValue.ManagedAccounts, Resources.CFFarmAccountsDisplayName, Resources.CFFarmAccounts,
				x => x);
		}

		/// <summary>
		/// Added services (no old value) and removed services (no new value) are skipped; a detail
		/// is added only when both accounts exist and their SIDs differ.
		/// </summary>
		private void GetSolutionAccountDetails(ICollection<ChangeDetail> details, IEnumerable<ChangeItem<ServiceData>> changes)
		{
			foreach (var itemChange in changes)
			{
				if (itemChange.OldValue == null)
				{
					continue;
				}
				if (itemChange.NewValue != null && itemChange.OldValue.Account != null && itemChange.NewValue.Account != null)
				{
					if (!itemChange.OldValue.Account.Sid.Equals(itemChange.NewValue.Account.Sid))
					{
						// The new service's display name is used as both the group label and the
						// item label.
						var reace = GetServiceDisplayName(itemChange.NewValue);
						DetailsChangeHelper.Add(details, reace, reace, itemChange.OldValue.Account.Name, itemChange.NewValue.Account.Name);
					}
				}
			}
		}

		/// <summary>
		/// The three listed service types get a resource template filled with the service name
		/// through the culture provider; any other type uses the raw Name.
		/// </summary>
		private string GetServiceDisplayName(ServiceData serviceData)
		{
			switch (serviceData.ServiceType)
			{
				case ServiceType.SharePoint5WindowsTimerService:
					return string.Format(_cultureFormatProvider, Resources.CFServiceDisplayNameWindowsTimerService, serviceData.Name);
				case ServiceType.WindowsSharePointServicesSearch:
					return string.Format(_cultureFormatProvider, Resources.CFServiceDisplayNameSearchService, serviceData.Name);
				case ServiceType.SharePointAdministration:
					return string.Format(_cultureFormatProvider, Resources.CFServiceDisplayNameAdminService, serviceData.Name);
				default:
					return serviceData.Name;
			}
		}


		/// <summary>
		/// Keyed by feature name; FillFeatureModel returns null rather than sub-item changes.
		/// </summary>
		private IEnumerable<SnapshotChange> GetFeaturesChanges(ChangeItem<FeatureData> change)
		{
			var fieldId = GetFeatureUrl(change);
			return _builder.GetChanges(
							change,
							ObjectType.FarmFeature,
							fieldId,
							_farmUrl,
							FillFeatureModel,
							FillFeatureProperties);
		}

		/// <summary>
		/// The old name wins, so a renamed feature keeps its previous name as key; if both sides
		/// are null the key is an empty string.
		/// </summary>
		private static string GetFeatureUrl(ChangeItem<FeatureData> change)
		{
			if (change.OldValue != null)
			{
				return change.OldValue.Name;
			}
			else if (change.NewValue != null)
			{
				return change.NewValue.Name;
			}

			return string.Empty;
		}

		private IEnumerable<SnapshotChange> FillFeatureModel(SnapshotChange snapshotChange, ChangeItem<FeatureData> change)
		{
			FillModel(snapshotChange);
			FillFeatureAdditionalItems(snapshotChange, change);

			return null;
		}

		/// <summary>
		/// The second callback only sets the CentralAdministration property.
		/// </summary>
		private void FillFeatureProperties(SnapshotChange snapshotChange, ChangeItem<FeatureData> change)
		{
			FillModel(snapshotChange);
		}


		/// <summary>
		/// Status is rendered with ToString for both old and new values.
		/// </summary>
		private void FillFeatureAdditionalItems(SnapshotChange snapshotChange, ChangeItem<FeatureData> change)
		{
			var featureDataOld = change.OldValue;
			var featureDataNew = change.NewValue;

			if (!string.Equals(featureDataOld.Name, featureDataNew.Name))
			{
				DetailsChangeHelper.Add(snapshotChange.Details, CommonItems.Name, featureDataOld.Name, featureDataNew.Name);
			}

			if (featureDataOld.Status != featureDataNew.Status)
			{
				DetailsChangeHelper.Add(snapshotChange.Details, CommonItems.Status, featureDataOld.Status.ToString(), featureDataNew.Status.ToString());
			}
		}


		/// <summary>
		/// Same rule as GetFeatureUrl: old name first, then new name, else empty string.
		/// </summary>
		private static string GetSolutionUrl(ChangeItem<SolutionData> change)
		{
			if (change.OldValue != null)
			{
				return change.OldValue.Name;
			}
			else if (change.NewValue != null)
			{
				return change.NewValue.Name;
			}

			return string.Empty;
		}

		private IEnumerable<SnapshotChange> FillSolutionModel(SnapshotChange snapshotChange, ChangeItem<SolutionData> change)
		{
			FillModel(snapshotChange);
			FillAdditionalItems(snapshotChange, change);

			return null;
		}

		private void FillAdditionalItems(SnapshotChange snapshotChange, ChangeItem<SolutionData> change)
		{
			var featureDataOld = change.OldValue;
			var featureDataNew = change.NewValue;

			if (!string.Equals(featureDataOld.Name, featureDataNew.Name))
			{
				DetailsChangeHelper.Add(snapshotChange.Details, CommonItems.Name, featureDataOld.Name, featureDataNew.Name);
			}

			// States are compared by display name, so RetractionInProgress against NotDeployed
			// maps to the same label on both sides and adds no detail.
			var solutionStateOld = GetSolutionDeploymentStateDisplayName(featureDataOld.DeploymentState);
			var solutionStateNew = GetSolutionDeploymentStateDisplayName(featureDataNew.DeploymentState);
			if (!solutionStateOld.Equals(solutionStateNew))
			{
				DetailsChangeHelper.Add(snapshotChange.Details, CommonItems.SolutionState, solutionStateOld, solutionStateNew);
			}

			// The time check goes through TimeUtils.Equals, and both times are formatted with the
			// culture provider.
			if (!TimeUtils.Equals(featureDataOld.LastOperationTime, featureDataNew.LastOperationTime))
			{
				DetailsChangeHelper.Add(snapshotChange.Details, Resources.CFSolutionLastOperationTimeDisplayName, Resources.CFSolutionLastOperationTime, featureDataOld.LastOperationTime.ToString(_cultureFormatProvider), featureDataNew.LastOperationTime.ToString(_cultureFormatProvider));
			}
		}

		/// <summary>
		/// Besides the CentralAdministration property, adds the deployment state label, taken from
		/// the old value when one exists, unless the change is Added.
		/// </summary>
		private void FillSolutionAdditionalItems(SnapshotChange snapshotChange, ChangeItem<SolutionData> change)
		{
			FillModel(snapshotChange);
			var data = change.OldValue ?? change.NewValue;
			if (data != null && snapshotChange.ChangeType != ChangeType.Added)
			{
				SnapshotExtensions.Add(snapshotChange.ObjectProperties, CommonItems.SolutionState, GetSolutionDeploymentStateDisplayName(data.DeploymentState));
			}
		}

		/// <summary>
		/// DeploymentInProgress and Deployed each get their own label; the three retraction or
		/// not-deployed states share the Removed label; any other state shows as Unknown.
		/// </summary>
		private static string GetSolutionDeploymentStateDisplayName(SolutionDeploymentState state)
		{
			switch (state)
			{
				case SolutionDeploymentState.DeploymentInProgress:
					return Resources.CFSolutionStateAdded;
				case SolutionDeploymentState.Deployed:
					return Resources.CFSolutionStateDeployed;
				case SolutionDeploymentState.RetractionInProgress:
				case SolutionDeploymentState.RetractionFailed:
				case SolutionDeploymentState.NotDeployed:
					return Resources.CFSolutionStateRemoved;
				default:
					return Resources.CFSolutionStateUnknown;
			}
		}
	}
}

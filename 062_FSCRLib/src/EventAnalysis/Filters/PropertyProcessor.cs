/*
 * Rewrites file-system change events so that each property detail becomes a readable pair of old
 * and new values. PropertyProcessor keeps six settings, and CreateFilterCore copies them into a
 * MangleComputer whose Mangle works on one event at a time. Mangle clones the event and drops the
 * details that are ignored for its change type. It sends each remaining detail to one of three
 * paths: security-descriptor diffing, attribute-bit diffing or plain value formatting. The results
 * go either into one combined event or into one event per detail. Static helpers do the same for
 * share user-limit, share-flag and share-permission changes, using property-name lists built once
 * in the static constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Security.AccessControl;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.EventAnalysis.Filters;
using FSCRLib.EventAnalysis.Locales;
using FSCRLib.Properties;
using FSCRLib.ServerAnalysis;
using FSCRLib.Streams.Util.Filters;
using EllaVan.Parsers;

namespace FSCRLib.EventAnalysis.Filters
{
	internal class PropertyProcessor : AlteringFilter2<FsEvent>
	{
		private readonly IIdentityTranslator identityTranslator;
		private readonly IPropertyInfo propInfo;
		private readonly bool convertInheritance;
		/// <summary>
		/// When set, a detail whose old and new values are equal, or both null, is dropped after
		/// parsing.
		/// </summary>
		private readonly bool skipUnchangedValues;
		/// <summary>
		/// When set, Mangle emits one cloned event per resulting detail instead of one event that
		/// holds all of them.
		/// </summary>
		private readonly bool splitDetails;
		/// <summary>
		/// When clear, audit properties still go to ParsePermissions but produce no detail there.
		/// </summary>
		private readonly bool includeAudit;
		
		protected override AlteringFilter2<FsEvent>.FilterCore CreateFilterCore()
		{
			return new PropertyProcessor.MangleComputer(this.identityTranslator, this.propInfo, this.convertInheritance, this.skipUnchangedValues, this.splitDetails, this.includeAudit);
		}

		public PropertyProcessor(IIdentityTranslator translator, IPropertyInfo propInfo, bool convertInheritance, bool skipUnchangedValues, bool splitDetails, bool includeAudit)
		{
			this.identityTranslator = translator;
			this.propInfo = propInfo;
			this.convertInheritance = convertInheritance;
			this.skipUnchangedValues = skipUnchangedValues;
			this.splitDetails = splitDetails;
			this.includeAudit = includeAudit;
		}
		
		/// <summary>
		/// Checks the name against the access, audit and ownership lists, so any property in one of
		/// them takes the permission path in ParseDetail.
		/// </summary>
		public static bool IsPermissionProperty(string prop)
		{
			return PropertyProcessor.accessList.Contains(prop) || PropertyProcessor.auditList.Contains(prop) || PropertyProcessor.ownershipList.Contains(prop);
		}

		/// <summary>
		/// Builds a fresh non-multi detail under the fixed share-user-limit name. TryFormatValue
		/// maps the infinite marker on either side to its replacement value and leaves a null side
		/// null. Its return value is not needed, because that branch never fails.
		/// </summary>
		internal static FsDetail ParseShareUserLimit(FsDetail detail)
		{
			FsDetail fsDetail = new FsDetail()
			{
				IsMulti = false, 
				PropName = TechnicalResources.Property_ShareUserLimit
			};

			string value = detail.OldVal;
			MangleComputer.TryFormatValue(fsDetail.PropName, ref value);
			fsDetail.OldVal = value;

			value = detail.NewVal;
			MangleComputer.TryFormatValue(fsDetail.PropName, ref value);
			fsDetail.NewVal = value;

			return fsDetail;
		}

		/// <summary>
		/// Old and new values are decimal integers parsed with the invariant culture, unlike the
		/// hex values used elsewhere in this class. It emits one caching detail built from the bits
		/// under CscMask, plus one Enable/Disable detail per boolean flag, keeping only entries
		/// whose two sides differ. For example, if only EncryptData is newly set, the result is a
		/// single encryption detail going from Disable to Enable. If both inputs are null, the list
		/// is empty.
		/// </summary>
		internal static ICollection<FsDetail> ParseShareFlagsModified(FsDetail detail)
		{
			var result = new List<FsDetail>();
			Shi1005 oldFlags = default;
			Shi1005 newFlags;
			TypeConverter converter = TypeDescriptor.GetConverter(typeof(LocalizableClientSideCaching));

			if (detail.OldVal is not null)
				oldFlags = (Shi1005)int.Parse(detail.OldVal, System.Globalization.CultureInfo.InvariantCulture);
			newFlags = default;

			if (detail.NewVal is not null)
				newFlags = (Shi1005)int.Parse(detail.NewVal, System.Globalization.CultureInfo.InvariantCulture);

			FsDetail cscDetail = new FsDetail()
			{
				PropName = TechnicalResources.Property_ShareCaching
			};

			// A null input side stays null in the output, so a detail with one side present always
			// differs and is kept.
			if (detail.OldVal is not null)
				cscDetail.OldVal = converter.ConvertToString(Shi1005.CscMask & oldFlags);

			if (detail.NewVal is not null)
				cscDetail.NewVal = converter.ConvertToString(Shi1005.CscMask & newFlags);

			// The static object.Equals accepts nulls, so two null sides count as equal.
			if (!Equals(cscDetail.OldVal, cscDetail.NewVal))
				result.Add(cscDetail);

			Dictionary<string, Shi1005> boolFlags = new Dictionary<string, Shi1005>
			{
				{TechnicalResources.Property_ShareAbe, Shi1005.AccessBasedDirectoryEnum},
				{TechnicalResources.Property_ShareEncryption, Shi1005.EncryptData},
				{TechnicalResources.Property_ShareBranchCache, Shi1005.EnableHash},
				{TechnicalResources.Property_ShareContinuousAvailability, Shi1005.EnableCa},
			};

			foreach (KeyValuePair<string, Shi1005> pair in boolFlags)
			{
				cscDetail = new FsDetail()
				{
					PropName = pair.Key
				};

				if (detail.OldVal is not null)
					cscDetail.OldVal = ((pair.Value & oldFlags) > 0) ? "Enable" : "Disable";

				if (detail.NewVal is not null)
					cscDetail.NewVal = ((pair.Value & newFlags) > 0) ? "Enable" : "Disable";

				if (!Equals(cscDetail.OldVal, cscDetail.NewVal))
					result.Add(cscDetail);
			}

			return result;
		}

		/// <summary>
		/// The arguments are SDDL text, whereas GetRawSecurityDescriptor decodes base64 binary
		/// descriptors.
		/// </summary>
		internal static FsDetail ParseSharePermissionsModified(string oldSidesSids, string newSidesSids, IIdentityTranslator identityTranslator)
		{
			RawSecurityDescriptor oldSt = new RawSecurityDescriptor(oldSidesSids);
			RawSecurityDescriptor newSt = new RawSecurityDescriptor(newSidesSids);
			return ParseSharePermissionsModified(oldSt, newSt, identityTranslator);
		}
		
		/// <summary>
		/// OldVal is rendered from old minus new and NewVal from new minus old, using the
		/// SDVisualizer subtraction operator. Only the Access section is rendered, with true passed
		/// to SDLocalized as ParsePermissions does for folder and share objects. Empty text becomes
		/// null.
		/// </summary>
		internal static FsDetail ParseSharePermissionsModified(RawSecurityDescriptor oldSt, RawSecurityDescriptor newSt, IIdentityTranslator identityTranslator)
		{
			SDVisualizer s1 = new SDVisualizer(identityTranslator, oldSt) - new SDVisualizer(identityTranslator, newSt);
			SDVisualizer s2 = new SDVisualizer(identityTranslator, newSt) - new SDVisualizer(identityTranslator, oldSt);
			var result = new FsDetail();
			result.IsMulti = true;
			var sedp = new SDLocalized(true);
			result.OldVal = s1.ToString(sedp, AccessControlSections.Access);
			result.NewVal = s2.ToString(sedp, AccessControlSections.Access);
			if (result.OldVal != null && result.OldVal.Length == 0) {
				result.OldVal = null;
			}
			
			if (result.NewVal != null && result.NewVal.Length == 0) {
				result.NewVal = null;
			}
			return result;
		}

		/// <summary>
		/// Details for attributes, owner and permissions are ignored on Add, Remove, Modify and
		/// Move. Rename ignores only owner and permissions. Any other change type has no entry, so
		/// IsNotIgnored keeps all of its details.
		/// </summary>
		static PropertyProcessor()
		{
			ownershipList = new List<string>(new [] { TechnicalResources.FileOwnershipProperty, TechnicalResources.RootFolderOwnershipProperty });
			accessList = new List<string>(new [] { TechnicalResources.FilePermissionsProperty, TechnicalResources.RootFolderPermissionsProperty, TechnicalResources.ClusteredStorage });
			auditList = new List<string>(new [] { TechnicalResources.FileAuditProperty, TechnicalResources.RootFolderAuditProperty });

			detailIgnorePropertyRange = new Dictionary<ChangeType, ICollection<string>>();
			var addModRemIgnordProps = new [] { TechnicalResources.Property_Attributes, TechnicalResources.PropertyOwner, TechnicalResources.Property_Permissions };
			detailIgnorePropertyRange.Add(ChangeType.Add, addModRemIgnordProps);
			detailIgnorePropertyRange.Add(ChangeType.Remove, addModRemIgnordProps);
			detailIgnorePropertyRange.Add(ChangeType.Modify, addModRemIgnordProps);
			detailIgnorePropertyRange.Add(ChangeType.Move, addModRemIgnordProps);
			var moveIgnordProps = new [] { TechnicalResources.PropertyOwner, TechnicalResources.Property_Permissions };
			detailIgnorePropertyRange.Add(ChangeType.Rename, moveIgnordProps);
		}

		private static readonly List<string> ownershipList;
		private static readonly List<string> accessList;
		private static readonly List<string> auditList;

		private static readonly Dictionary<ChangeType, ICollection<string>> detailIgnorePropertyRange;

		private sealed class MangleComputer : FilterCore
		{
			private readonly IIdentityTranslator identityTranslator;
			private readonly IPropertyInfo propInfo;
			private readonly bool convertInheritance;
			private readonly bool skipUnchangedValues;
			private readonly bool splitDetails;
			private readonly bool includeAudit;
			/// <summary>
			/// An event whose object type is in this list makes isShareInfo true, and that flag is
			/// passed to SDLocalized when permissions are rendered.
			/// </summary>
			private readonly List<string> SupportedObjectTypes = new List<string>() { TechnicalResources.Folder, TechnicalResources.Share };

			public MangleComputer(IIdentityTranslator translator, IPropertyInfo propInfo, bool convertInheritance, bool skipUnchangedValues, bool splitDetails, bool includeAudit)
			{
				this.identityTranslator = translator;
				this.propInfo = propInfo;
				this.convertInheritance = convertInheritance;
				this.skipUnchangedValues = skipUnchangedValues;
				this.splitDetails = splitDetails;
				this.includeAudit = includeAudit;
			}
			
			/// <summary>
			/// A null event throws. An event with no details is returned unchanged as a single
			/// result.
			/// </summary>
			public override IEnumerable<FsEvent> Mangle(FsEvent data)
			{
				if (data == null)
				{
					throw new ArgumentNullException(TechnicalResources.MangleRequiresData);
				}
				
				if (data.Details.Count == 0) // no details, just return
				{
					return GetTrivialResult(data);
				}

				bool isShareInfo = this.SupportedObjectTypes.Contains(data.ObjectType);

				List<FsEvent> events = new List<FsEvent>();

				// The clone keeps the event's metadata while its detail list is refilled with
				// parsed details.
				FsEvent resultEvent = (FsEvent)data.Clone();
				resultEvent.Details.Clear();

				foreach (FsDetail detail in data.Details)
				{
					if (IsNotIgnored(data.ChangeType, detail.PropName))
					{
						// Starts from the unparsed detail, so if parsing throws, the exception is
						// traced and the original detail is kept as is.
						IEnumerable<FsDetail> details = AlteringHelper.GetTrivialResult<FsDetail>(detail);
						try
						{
							details = this.ParseDetail(detail, isShareInfo);
						}
						catch (Exception ex)
						{
							Tracer.TraceFormatInfo(TraceLevel.DefaultLevel, "Could not parse the detail {0}: {1}", new object[] { detail != null ? detail.PropName : string.Empty, ex });
						}


						// A detail that parses to nothing adds no event. If every detail is
						// ignored or empty, split mode returns no events at all, while combined
						// mode still returns the event with an empty detail list.
						if (this.splitDetails)
						{
							foreach (FsDetail d in details)
							{
								FsEvent modified = (FsEvent)data.Clone();
								modified.Details.Clear();
								modified.Details.Add(d);
								events.Add(modified);
							}

							continue;
						}

						foreach (FsDetail d in details)
						{
							resultEvent.Details.Add(d);
						}
					}
				}

				if (this.splitDetails)
				{
					return events;
				}

				return AlteringHelper.GetTrivialResult<FsEvent>(resultEvent);
			}

			/// <summary>
			/// Looks up the ignore set for the change type. A change type without an entry ignores
			/// nothing.
			/// </summary>
			private bool IsNotIgnored(ChangeType changeType, string propName)
			{
				ICollection<string> ignoreProps;
				if (detailIgnorePropertyRange.TryGetValue(changeType, out ignoreProps))
				{
					return !ignoreProps.Contains(propName);
				}

				return true;
			}

			/// <summary>
			/// Permission properties go to ParsePermissions, and a DataSizeIsEstimated detail goes
			/// to attribute-bit diffing. Every other detail is formatted by simple, which clones
			/// the detail itself.
			/// </summary>
			private IEnumerable<FsDetail> ParseDetail(FsDetail initialDetail, bool isShareInfo)
			{
				FsDetail detail = (FsDetail)initialDetail.Clone();

				IEnumerable<FsDetail> steps;
				if (PropertyProcessor.IsPermissionProperty(detail.PropName))
				{
					steps = this.ParsePermissions(detail, isShareInfo);
				}
				else if (detail.PropName == TechnicalResources.DataSizeIsEstimated)
				{
					steps = this.ParseAttributes(detail);
				}
				else
				{
					steps = simple(initialDetail);
				}

				if (this.skipUnchangedValues)
					return SkipUnchanged(steps);

				return steps;
			}

			/// <summary>
			/// Runs lazily, dropping each detail whose old and new strings are equal, including
			/// when both are null.
			/// </summary>
			private IEnumerable<FsDetail> SkipUnchanged(IEnumerable<FsDetail> steps)
			{
				foreach (FsDetail detail in steps)
				{
					if (!(detail.OldVal == detail.NewVal || (detail.OldVal == null && detail.NewVal == null)))
					{
						yield return detail;
					}
				}
			}

			/// <summary>
			/// Both sides are formatted; if either formatting call reports failure, the detail is
			/// dropped. A parse exception inside TryFormatValue propagates to Mangle, which then
			/// keeps the original detail.
			/// </summary>
			private static IEnumerable<FsDetail> simple(FsDetail initial)
			{
				FsDetail result = (FsDetail)initial.Clone();
				string oldValue = initial.OldVal;
				string newValue = initial.NewVal;

				if (MangleComputer.TryFormatValue(result.PropName, ref oldValue)
				&& MangleComputer.TryFormatValue(result.PropName, ref newValue))
				{
					result.OldVal = oldValue;
					result.NewVal = newValue;
					return AlteringHelper.GetTrivialResult<FsDetail>(result);
				}

				return AlteringHelper.GetEmptyResult<FsDetail>();
			}

			/// <summary>
			/// Reformats the value in place for display. A null value is kept and reported as
			/// success, and properties with no matching branch pass through unchanged.
			/// </summary>
			public static bool TryFormatValue(string propertyName, ref string value)
			{
				if (value is null)
				{
					// Failsafe strategy is to keep the value.
					return true;
				}

				if (propertyName == TechnicalResources.Property_DataSize)
				{
					// The data size arrives as hex. For example, 3E8 becomes 1000 and is written
					// with group separators and no decimals.
					value = Funcs.Formatter("{0:N0}", ulong.Parse(value, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture));

				}
				else if (propertyName == TechnicalResources.PropertyCreated || propertyName == TechnicalResources.PropertyModified || propertyName == TechnicalResources.PropertyAccessed)
				{
					// The hex value is read as DateTime ticks. The resulting DateTime has an
					// unspecified Kind, which ToLocalTime treats as UTC. A tick count out of range
					// throws, which Mangle catches.
					long timestamp = long.Parse(value, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture);
					DateTime dateTime = new DateTime(timestamp);

// Convert the UTC time to the local time zone
					var localDateTime = dateTime.ToLocalTime();

					value = localDateTime.ToString();
				}
				else if (propertyName == TechnicalResources.Property_ShareUserLimit)
				{
					if (value == TechnicalResources.Property_ShareUserLimit_InfiniteString)
					{
						value = TechnicalResources.Property_ShareUserLimit_InfiniteValue;
					}

				}

				return true;
			}

			/// <summary>
			/// Both sides are hex attribute masks. A null or empty side counts as 0 and is not
			/// normalized. diffOld holds the bits present only in old, and diffNew the bits present
			/// only in new. For example, raw old 0x1 normalizes to 0x2001 and raw new 0x3 to
			/// 0x2003; the XOR is 0x2, so diffOld is 0 and diffNew is 0x2 (Hidden).
			/// </summary>
			private IEnumerable<FsDetail> ParseAttributes(FsDetail initialDetail)
			{
				FsDetail detail = new FsDetail();
				detail.PropName = initialDetail.PropName;
				detail.IsMulti = this.propInfo.IsMulti(initialDetail);
				TypeConverter converter = TypeDescriptor.GetConverter(typeof(LocalizableSimpleFileAttributes));

				int oldValueInt = 0;
				if (!string.IsNullOrEmpty(initialDetail.OldVal))
				{
					oldValueInt = NormalizeAttributes(int.Parse(initialDetail.OldVal, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture));
				}

				int newValueInt = 0;
				if (!string.IsNullOrEmpty(initialDetail.NewVal))
				{
					newValueInt = NormalizeAttributes(int.Parse(initialDetail.NewVal, System.Globalization.NumberStyles.AllowHexSpecifier, System.Globalization.CultureInfo.InvariantCulture));
				}

				int diffOld = oldValueInt & (oldValueInt ^ newValueInt);
				int diffNew = ~oldValueInt & (oldValueInt ^ newValueInt);

				detail.OldVal = converter.ConvertToString(diffOld);
				detail.NewVal = converter.ConvertToString(diffNew);
				// A side that was missing in the input, or whose rendered difference is empty, is
				// reported as null.
				if (initialDetail.OldVal == null || string.IsNullOrEmpty(detail.OldVal))
				{
					detail.OldVal = null;
				}
				if (initialDetail.NewVal == null || string.IsNullOrEmpty(detail.NewVal))
				{
					detail.NewVal = null;
				}

				return AlteringHelper.GetTrivialResult<FsDetail>(detail);
			}

			/// <summary>
			/// Clears the bits for directory, device, normal, temporary, sparse, reparse point and
			/// offline, so changes to them never appear. It then inverts NotContentIndexed. For
			/// example, raw 0x2010 becomes 0x2000 after masking and 0 after the inversion.
			/// </summary>
			private int NormalizeAttributes(int value)
			{
				int parsedValue = value;

				const int ignoredAttributes = (int)(FileAttributes.Directory | FileAttributes.Device | FileAttributes.Normal | FileAttributes.Temporary | FileAttributes.SparseFile | FileAttributes.ReparsePoint | FileAttributes.Offline);
				return (parsedValue & ~ignoredAttributes) ^ (int)FileAttributes.NotContentIndexed;
			}

			/// <summary>
			/// Maps the property to the descriptor sections to render: Owner and Group for
			/// ownership, Access for permissions, and Audit only when includeAudit is set. At most
			/// one entry is added. With no entry the returned list is empty.
			/// </summary>
			public IEnumerable<FsDetail> ParsePermissions(FsDetail detail, bool isShareInfo)
			{
				SDLocalized sedp = new SDLocalized(isShareInfo);
				Dictionary<string, AccessControlSections> parts = new Dictionary<string, AccessControlSections>();
				if (PropertyProcessor.ownershipList.Contains(detail.PropName))
				{
					parts[detail.PropName] = AccessControlSections.Owner | AccessControlSections.Group;
				}
				else if (PropertyProcessor.accessList.Contains(detail.PropName))
				{
					parts[detail.PropName] = AccessControlSections.Access;
				}
				else if (this.includeAudit && PropertyProcessor.auditList.Contains(detail.PropName))
				{
					parts[detail.PropName] = AccessControlSections.Audit;
				}


				List<FsDetail> result = new List<FsDetail>();

				// Null or empty values become a descriptor parsed from an empty SDDL string, so
				// the two sides can still be subtracted. Invalid base64 throws, and Mangle then
				// keeps the original detail.
				RawSecurityDescriptor oldSt = GetRawSecurityDescriptor(detail.OldVal);
				RawSecurityDescriptor newSt = GetRawSecurityDescriptor(detail.NewVal);

				// Applied to both sides, so only explicit ACEs are compared and changes in
				// inherited entries do not show.
				if (this.convertInheritance)
				{
					oldSt = ConvertShareInheritanceFlags(oldSt);
					newSt = ConvertShareInheritanceFlags(newSt);
				}

				SDVisualizer s1 = new SDVisualizer(this.identityTranslator, oldSt) - new SDVisualizer(this.identityTranslator, newSt);
				SDVisualizer s2 = new SDVisualizer(this.identityTranslator, newSt) - new SDVisualizer(this.identityTranslator, oldSt);
				foreach (string part in parts.Keys)
				{
					var d = new FsDetail();
					d.PropName = part;
					d.IsMulti = this.propInfo.IsMulti(detail);
					d.OldVal = s1.ToString(sedp, parts[part]);
					d.NewVal = s2.ToString(sedp, parts[part]);
					if (detail.OldVal == null || string.IsNullOrEmpty(d.OldVal)) {
						d.OldVal = null;
					}
					
					if (detail.NewVal == null || string.IsNullOrEmpty(d.NewVal)) {
						d.NewVal = null;
					}
					result.Add(d);
				}

				return result;
			}

			/// <summary>
			/// Copies the control flags, owner and group. It rebuilds the SACL and DACL keeping
			/// only ACEs without the Inherited flag, in their original order, since each is
			/// inserted at the end. A null ACL stays null.
			/// </summary>
			private static RawSecurityDescriptor ConvertShareInheritanceFlags(RawSecurityDescriptor sd)
			{
				RawSecurityDescriptor sd2 = new RawSecurityDescriptor(sd.ControlFlags, sd.Owner, sd.Group, null, null);

				if (sd.SystemAcl is not null)
				{
					sd2.SystemAcl = new RawAcl(sd.SystemAcl.Revision, sd.SystemAcl.Count);

					AceEnumerator aceEnumerator = sd.SystemAcl.GetEnumerator();
					while (aceEnumerator.MoveNext())
					{
						GenericAce ace = aceEnumerator.Current;

						// Remove inherited ACEs.
						if ((ace.AceFlags & AceFlags.Inherited) == 0)
						{
							sd2.SystemAcl.InsertAce(sd2.SystemAcl.Count, ace);
						}
					}
				}

				if (sd.DiscretionaryAcl != null)
				{
					sd2.DiscretionaryAcl = new RawAcl(sd.DiscretionaryAcl.Revision, sd.DiscretionaryAcl.Count);

					AceEnumerator aceEnumerator = sd.DiscretionaryAcl.GetEnumerator();
					while (aceEnumerator.MoveNext())
					{
						GenericAce ace = aceEnumerator.Current;

						// Remove inherited ACEs.
						if ((ace.AceFlags & AceFlags.Inherited) == 0)
						{
							sd2.DiscretionaryAcl.InsertAce(sd2.DiscretionaryAcl.Count, ace);
						}
					}
				}

				return sd2;
			}

			/// <summary>
			/// Decodes a base64 binary security descriptor, starting at offset 0.
			/// </summary>
			private static RawSecurityDescriptor GetRawSecurityDescriptor(string sdAsStringOrNull)
			{
				if (!string.IsNullOrEmpty(sdAsStringOrNull))
				{
					byte[] rawSD = Convert.FromBase64String(sdAsStringOrNull);
					return new RawSecurityDescriptor(rawSD, 0);
				}

				return new RawSecurityDescriptor(string.Empty);
			}
		}
	}
}

/*
 * Turns WMI object properties and rule templates into object names and change records. The static
 * ParseObject builds an object's stored and display names from the rule's templates. For registry
 * link rules it also writes generated key and value patterns back into the rule's records.
 * ParsePropertyModified is the instance entry point: it picks a parser by property name and wraps
 * each result in an ExtChange. Security descriptors are compared both ways through SDVisualizer
 * subtraction, share flags become one record per flag, and delimited lists are compared value by
 * value. The instance holds the identity translator and the previous version, which decides how an
 * old descriptor string is read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Security.AccessControl;
using System.Text.RegularExpressions;

using EllaVan.Parsers;
using SCMLib.DatabaseManagement;
using SCMLib.DataCollecting.FileShares;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.Locales;
using SCMLib.EventAnalysis.Rules;
using SCMLib.Properties;

namespace SCMLib.WMIObjects
{
	public class WMIParser
	{
		/// <summary>
		/// The translator resolves identities when descriptors are rendered; prevVersion is
		/// compared with Globals.Sccr30 to choose how old descriptor text is parsed.
		/// </summary>
		public WMIParser(IIdentityTranslator iit, Version prevVersion)
		{
			this._translator = iit;
			this._prevVersion = prevVersion;
		}

		/// <summary>
		/// Returns false, and logs the exception, when rule is null or its name template cannot be
		/// filled; a failing display template is only logged and leaves strObjUiName unchanged.
		/// </summary>
		public static bool ParseObject(WMIObject curObj, Rule rule, ref string strObjName, ref string strObjUiName, ref string strDBObjectType, ref Rule rule_)
		{
			if (rule == null)
			{
				return false;
			}
			try
			{
				strObjName = ReplaceName(rule.ObjectNameTemplate, curObj);
			}
			catch (Exception e)
			{
				// ObjectNameTemplate may itself be null, so the logged template text is read
				// defensively.
				var s = rule.ObjectNameTemplate == null ? null : rule.ObjectNameTemplate.template;
				Tracer.TraceFormatInfo("WMIParser.ParseObject(), ObjectNameTemplate for {0} failed with exception {1}", s, e);
				return false;
			}
			if (rule.DisplayTemplate != null)
			{
				try
				{
					strObjUiName = ReplaceName(rule.DisplayTemplate, curObj);
				}
				catch (Exception e)
				{
					Tracer.TraceFormatInfo("WMIParser.ParseObject(), DisplayTemplate for {0} failed with exception {1}", rule.DisplayTemplate.template, e);
				}
			}
			// The object type is set only after the name template has succeeded.
			strDBObjectType = rule.dbObjectType;
			List<string> lst = new List<string>();
			// The record templates come from rule_, not rule; each record's template is
			// overwritten in place, so rule_ holds the generated patterns once this returns.
			if (rule_ is RegistryLinkRule)
			{
				foreach (var reg in ((RegistryLinkRule)rule_).registryRecords)
				{
					lst = new List<string>();
					if (reg.registryKey != null)
					{
						try
						{
							foreach (string name in reg.registryKey.propertyList)
							{
								// Property values are regex-escaped here, while ReplaceName
								// unescapes them, because these generated templates are used as
								// regular expressions.
								lst.Add(Regex.Escape(curObj.FindPropertyNoCase(name).GetStrValue()));
							}
							reg.registryKey.template = reg.registryKey.Generate(lst.ToArray());
						}
						catch (Exception e)
						{
							var s = reg.registryKey == null ? null : reg.registryKey.template;
							Tracer.TraceFormatInfo("WMIParser.ParseObject(), registryKey.template '{0}' failed with exception '{1}'", s, e);
							// A failure skips the rest of this record, including its value
							// template, and moves on to the next record.
							continue;
						}
					}

					if (reg.registryValue != null)
					{
						// The list is reused, so it is cleared to keep key arguments out of the
						// value template.
						lst.Clear();
						try
						{
							foreach (string name in reg.registryValue.propertyList)
							{
								lst.Add(Regex.Escape(curObj.FindPropertyNoCase(name).GetStrValue()));
							}
							reg.registryValue.template = reg.registryValue.Generate(lst.ToArray());
						}
						catch (Exception e)
						{
							var s = reg.registryValue == null ? null : reg.registryValue.template;
							Tracer.TraceFormatInfo("WMIParser.ParseObject(), registryValue.template '{0}' failed with exception '{1}'", s, e);
							continue;
						}
					}
				}
			}

			return true;
		}

		internal static PropertyMultipleChange ParseFileGlobalAuditModified(string av, string fv, IIdentityTranslator translator)
		{
			return ParseAuditModified(av, fv, translator, new FileSDLocalized(false));
		}

		internal static PropertyMultipleChange ParseRegistryGlobalAuditModified(string av, string fv, IIdentityTranslator translator)
		{
			return ParseAuditModified(av, fv, translator, new RegistrySDLocalized(false));
		}

		internal static PropertyMultipleChange ParseAuditModified(string av, string fv, IIdentityTranslator translator, ISDLocalizedStringsProvider stringsProvider)
		{
			// Both inputs are parsed as SDDL text, so malformed input throws from here to the
			// caller.
			RawSecurityDescriptor objsd1 = new RawSecurityDescriptor(av);
			RawSecurityDescriptor objsd2 = new RawSecurityDescriptor(fv);
			// Subtracting one way and then the other leaves the entries that exist only in the old
			// descriptor and only in the new one; entries found in both drop out.
			var oldVisu = new SDVisualizer(translator, objsd1) - new SDVisualizer(translator, objsd2);
			var newVisu = new SDVisualizer(translator, objsd2) - new SDVisualizer(translator, objsd1);

			var result = new PropertyMultipleChange();
			result.OldValue = oldVisu.ToString(stringsProvider, AccessControlSections.Audit);
			result.NewValue = newVisu.ToString(stringsProvider, AccessControlSections.Audit);

			// An empty rendering means nothing differs on that side, and it is stored as null.
			if (result.OldValue != null)
			{
				if (result.OldValue.Length == 0)
					result.OldValue = null;
			}
			if (result.NewValue != null)
			{
				if (result.NewValue.Length == 0)
					result.NewValue = null;
			}

			return result;
		}

		/// <summary>
		/// Same two-way comparison as ParseAuditModified, but over descriptors the caller has
		/// already built, rendering the Access section with FileSDLocalized(true).
		/// </summary>
		internal static PropertyMultipleChange ParseSharePermissionsModified(RawSecurityDescriptor av, RawSecurityDescriptor fv, IIdentityTranslator translator)
		{
			var oldVisu = new SDVisualizer(translator, av) - new SDVisualizer(translator, fv);
			var newVisu = new SDVisualizer(translator, fv) - new SDVisualizer(translator, av);

			var result = new PropertyMultipleChange();
			ISDLocalizedStringsProvider stringsProvider = new FileSDLocalized(true);
			result.OldValue = oldVisu.ToString(stringsProvider, AccessControlSections.Access);
			result.NewValue = newVisu.ToString(stringsProvider, AccessControlSections.Access);

			if (result.OldValue != null)
			{
				if (result.OldValue.Length == 0)
					result.OldValue = null;
			}

			if (result.NewValue != null)
			{
				if (result.NewValue.Length == 0)
					result.NewValue = null;
			}

			return result;
		}

		/// <summary>
		/// With security30 the text is SDDL. Otherwise it is hex text turned into the binary
		/// descriptor form, and null or empty text becomes the descriptor parsed from an empty
		/// string.
		/// </summary>
		private static RawSecurityDescriptor CreateSD(string s, bool security30)
		{
			if (security30)
			{
				return new RawSecurityDescriptor(s);
			}

			if (String.IsNullOrEmpty(s))
			{
				return new RawSecurityDescriptor(string.Empty);
			}

			return new RawSecurityDescriptor(SoapHexBinary.Parse(s).Value, 0);
		}

		/// <summary>
		/// Casts lazily, so a wrong element type throws InvalidCastException only when that element
		/// is enumerated.
		/// </summary>
		private static IEnumerable<T> CastIEnumerable<T>(IEnumerable en)
		{
			foreach (var curobj in en)
			{
				yield return (T)curobj;
			}
		}

		/// <summary>
		/// Each property in the template's list is looked up case-insensitively on the object and
		/// unescaped, and the values are passed to Generate in list order. A missing property
		/// throws, and ParseObject catches it.
		/// </summary>
		private static string ReplaceName(StringTemplate template, WMIObject curObj)
		{
			var values = new List<string>();
			foreach (var name in template.propertyList)
			{
				values.Add(Funcs.UnescapeString(curObj.FindPropertyNoCase(name).GetStrValue()));
			}
			return template.Generate(values.ToArray());
		}

		/// <summary>
		/// Turns one changed property of an object into its change records, one ExtChange each:
		/// security descriptors and share flags become one record per section or flag, value lists
		/// one per inner value, member lists one per member when multi is set; any other property
		/// is one record under the rule's display names.
		/// </summary>
		public List<ExtChange> ParsePropertyModified(Rule rule, string propName, string oldValue, string newValue, bool multi, ChangeType changeType)
		{
			var cng = new PropertyChange { Name = propName, OldValue = oldValue, NewValue = newValue };
			IEnumerable<IScDetail> details;
			switch (propName)
			{
				case RootPropertyNames.RegSecurityDescriptor:
					details = ParseSecurity(cng, _translator);
					break;
				case Property_ShareSecurityDescriptor:
					details = ParseSharePermissions(cng, _translator);
					break;
				case Property_ShareFlags:
					details = ParseShiFlags(cng);
					break;
				case RootPropertyNames.RegValues:
					details = ArrayInnerPropsCompare(oldValue, newValue);
					break;
				case Property_GroupMembers:
					var members = ParseStringArray(cng, ";", multi);
					HandleDisplayNames(members, rule);
					details = members;
					break;
				default:
					HandleDisplayNames(cng, rule);
					details = new IScDetail[] { cng };
					break;
			}
			// One ExtChange is made for each detail, all sharing the rule; a parser that finds no
			// differences gives an empty list.
			return details.Select(detail => new ExtChange(detail) { Rule = rule }).ToList();
		}

		private void HandleDisplayNames(IEnumerable<PropertyChange> cng, Rule rule)
		{
			foreach (var change in cng)
			{
				HandleDisplayNames(change, rule);
			}
		}

		/// <summary>
		/// The name mapping is applied before the value mapping. The new value is replaced first,
		/// then the old one, and every entry is checked in turn. A later entry whose value equals
		/// an earlier entry's display value is matched again: with entries ("1","On") then
		/// ("On","Yes"), "1" ends up as "Yes".
		/// </summary>
		private void HandleDisplayNames(PropertyChange cng, Rule rule)
		{
			if (rule.PropertyDisplayName != null)
			{
				cng.Name = rule.PropertyDisplayName;
			}

			foreach (var propvalue in rule.valueDisplayNames)
			{
				if (propvalue.value == cng.NewValue)
				{
					cng.NewValue = propvalue.displayValue;
				}

				if (propvalue.value == cng.OldValue)
				{
					cng.OldValue = propvalue.displayValue;
				}
			}
		}

		/// <summary>
		/// Each of the three sections gives at most one record, and a section is left out when
		/// neither side differs. Owner and group share one plain PropertyChange; access and audit
		/// use PropertyMultipleChange.
		/// </summary>
		private ICollection<IScDetail> ParseSecurity(PropertyChange cng, IIdentityTranslator iit)
		{
			Dictionary<string, AccessControlSections> dic = new Dictionary<string, AccessControlSections>();
			dic[TechnicalResources.RegistryKeyOwnershipProperty] = AccessControlSections.Owner | AccessControlSections.Group;
			dic[TechnicalResources.RegistryKeyPermissionsProperty] = AccessControlSections.Access;
			dic[TechnicalResources.RegistryKeyAuditProperty] = AccessControlSections.Audit;
			List<IScDetail> result = new List<IScDetail>();
			string av = Funcs.UnescapeString(cng.OldValue);
			if (av == null)
				av = String.Empty;
			string fv = Funcs.UnescapeString(cng.NewValue);
			if (fv == null)
				fv = String.Empty;

			// Only the old value may still be SDDL from the Sccr30 version; the new value is
			// always read as hex.
			RawSecurityDescriptor objsd1 = CreateSD(av, _prevVersion == Globals.Sccr30);
			RawSecurityDescriptor objsd2 = CreateSD(fv, false);
			var oldVisu = new SDVisualizer(iit, objsd1) - new SDVisualizer(iit, objsd2);
			var newVisu = new SDVisualizer(iit, objsd2) - new SDVisualizer(iit, objsd1);

			foreach (string key in dic.Keys)
			{
				PropertyChange prop = null;
				if (key == TechnicalResources.RegistryKeyOwnershipProperty)
				{
					prop = new PropertyChange();
				}
				else
				{
					prop = new PropertyMultipleChange();
				}
				prop.Name = key;
				prop.OldValue = oldVisu.ToString(new RegistrySDLocalized(true), dic[key]);
				prop.NewValue = newVisu.ToString(new RegistrySDLocalized(true), dic[key]);

				if (prop.OldValue != null && prop.OldValue.Length == 0)
					prop.OldValue = null;
				if (prop.NewValue != null && prop.NewValue.Length == 0)
					prop.NewValue = null;

				// Both sides are already null when the section is unchanged, so nothing is added
				// for it.
				if ((prop.OldValue != null) || (prop.NewValue != null))
				{
					result.Add(prop);
				}
			}
			return result;
		}

		/// <summary>
		/// Always returns exactly one record, named as the file share permissions property, even
		/// when both sides are null.
		/// </summary>
		private ICollection<IScDetail> ParseSharePermissions(PropertyChange cng, IIdentityTranslator iit)
		{
			string av = Funcs.UnescapeString(cng.OldValue);
			if (av == null)
				av = String.Empty;
			string fv = Funcs.UnescapeString(cng.NewValue);
			if (fv == null)
				fv = String.Empty;

			RawSecurityDescriptor objsd1 = CreateSD(av, _prevVersion == Globals.Sccr30);
			RawSecurityDescriptor objsd2 = CreateSD(fv, false);

			var result = ParseSharePermissionsModified(objsd1, objsd2, iit);
			result.Name = TechnicalResources.FileSharePermissionsProperty;
			return new List<IScDetail>(new IScDetail[] { result });
		}

		/// <summary>
		/// A null side parses as 0 for the bit tests but keeps a null value in every record. So
		/// when one side is null, each flag record is added: null never equals "0" or "1".
		/// </summary>
		private List<PropertyChange> ParseShiFlags(PropertyChange cng)
		{
			List<PropertyChange> result = new List<PropertyChange>();
			Shi1005 prevShi = 0;
			if (cng.OldValue != null)
				prevShi = (Shi1005)Int32.Parse(Funcs.UnescapeString(cng.OldValue), CultureInfo.InvariantCulture);
			Shi1005 futShi = 0;
			if (cng.NewValue != null)
				futShi = (Shi1005)Int32.Parse(Funcs.UnescapeString(cng.NewValue), CultureInfo.InvariantCulture);
			//caching
			PropertyChange prop = new PropertyChange();
			prop.Name = Property_ShareCaching;
			if (cng.OldValue != null)
				prop.OldValue = (48 & (int)prevShi).ToString(CultureInfo.InvariantCulture);
			if (cng.NewValue != null)
				prop.NewValue = (48 & (int)futShi).ToString(CultureInfo.InvariantCulture);
			if (prop.OldValue != prop.NewValue)
			{
				result.Add(prop);
			}

			//others
			Dictionary<string, Shi1005> dict = new Dictionary<string, Shi1005>();
			dict[Property_ShareAbe] = Shi1005.AccessBasedDirectoryEnum;
			dict[Property_ShareEncryption] = Shi1005.EncryptData;
			dict[Property_ShareBranchCache] = Shi1005.EnableHash;
			
			foreach (var kv in dict)
			{
				prop = new PropertyChange();
				prop.Name = kv.Key;
				if (cng.OldValue != null)
					prop.OldValue = ((((int)kv.Value) & (int)prevShi) > 0 ? 1 : 0).ToString(CultureInfo.InvariantCulture);
				if (cng.NewValue != null)
					prop.NewValue = ((((int)kv.Value) & (int)futShi) > 0 ? 1 : 0).ToString(CultureInfo.InvariantCulture);
				// Strings are compared by value, so unchanged flags produce no record.
				if (prop.OldValue != prop.NewValue)
				{
					result.Add(prop);
				}
			}
			return result;
		}

		/// <summary>
		/// Counts each unescaped value: minus one per old occurrence, plus one per new one, so
		/// duplicates are weighed. Old "a;b;b" and new "b;c" give a -1, b -1 and c +1. With multi,
		/// that is one record per unit of count: a removed, b removed, c added. Without multi, it
		/// is one record whose old value joins a and b with Globals.MultiValueDelim and whose new
		/// value is c.
		/// </summary>
		private List<PropertyMultipleChange> ParseStringArray(PropertyChange cng, string delim, bool multi)
		{
			List<PropertyMultipleChange> lst = new List<PropertyMultipleChange>();
			string[] ar1 = new string[0], ar2 = new string[0];
			if (!String.IsNullOrEmpty(cng.OldValue))
				ar1 = cng.OldValue.Split(new string[] { delim }, StringSplitOptions.None);
			if (!String.IsNullOrEmpty(cng.NewValue))
				ar2 = cng.NewValue.Split(new string[] { delim }, StringSplitOptions.None);
			Dictionary<string, int> invlist = new Dictionary<string, int>();
			foreach (string str in ar1)
			{
				string unstr = Funcs.UnescapeString(str);
				if (!invlist.ContainsKey(unstr))
				{
					invlist[unstr] = 0;
				}
				invlist[unstr]--;
			}
			foreach (string str in ar2)
			{
				string unstr = Funcs.UnescapeString(str);
				if (!invlist.ContainsKey(unstr))
				{
					invlist[unstr] = 0;
				}
				invlist[unstr]++;
			}
			string prevmsg = null;
			string futuremsg = null;
			foreach (var kvp in invlist)
			{
				if (kvp.Value < 0)
				{
					// The loop runs once per removed occurrence, for example twice for a count of
					// -2.
					for (int i = 0; i > kvp.Value; i--)
					{
						if (multi)
						{
							PropertyMultipleChange prop = new PropertyMultipleChange();
							prop.Name = cng.Name;
							prop.OldValue = kvp.Key;
							prop.NewValue = null;
							lst.Add(prop);
						}
						else
						{
							if (prevmsg == null)
								prevmsg = String.Empty;
							else
								prevmsg += Globals.MultiValueDelim;
							prevmsg += kvp.Key;
						}
					}
				}
				if (kvp.Value > 0)
				{
					for (int i = 0; i < kvp.Value; i++)
					{
						if (multi)
						{
							PropertyMultipleChange prop = new PropertyMultipleChange();
							prop.Name = cng.Name;
							prop.OldValue = null;
							prop.NewValue = kvp.Key;
							lst.Add(prop);
						}
						else
						{
							if (futuremsg == null)
								futuremsg = String.Empty;
							else
								futuremsg += Globals.MultiValueDelim;
							futuremsg += kvp.Key;
						}
					}
				}
			}
			// Without multi one record is always added, with both values null when the lists
			// match.
			if (!multi)
			{
				PropertyMultipleChange prop = new PropertyMultipleChange();
				prop.Name = cng.Name;
				prop.OldValue = prevmsg;
				prop.NewValue = futuremsg;
				lst.Add(prop);
			}

			return lst;
		}

		/// <summary>
		/// Entries are split on ';' with empty pieces dropped, then each entry on Globals.PropDelim
		/// into name and value. An entry without the delimiter throws at objs[1], and for repeated
		/// names the last one wins.
		/// </summary>
		internal static List<PropertyChange> ArrayInnerPropsCompare(string av, string fv)
		{
			List<PropertyChange> cngs = new List<PropertyChange>();

			string[] ar1 = new string[0], ar2 = new string[0];
			if (av != null)
				ar1 = av.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			if (fv != null)
				ar2 = fv.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			Dictionary<string, string> dic1 = new Dictionary<string, string>();
			Dictionary<string, string> dic2 = new Dictionary<string, string>();
			foreach (string str in ar1)
			{
				string[] objs = str.Split(Globals.PropDelim, StringSplitOptions.None);
				dic1[Funcs.UnescapeString(objs[0])] = Funcs.UnescapeString(objs[1]);
			}
			foreach (string str in ar2)
			{
				string[] objs = str.Split(Globals.PropDelim, StringSplitOptions.None);
				dic2[Funcs.UnescapeString(objs[0])] = Funcs.UnescapeString(objs[1]);
			}

			foreach (var kvp in dic1)
			{
				if (!dic2.ContainsKey(kvp.Key))
				{
					// Removed names give a DynamicPropertyChange with only the old value, and
					// added names one with only the new value. Changed values give a plain
					// PropertyChange with both.
					DynamicPropertyChange dc = new DynamicPropertyChange();
					dc.Name = kvp.Key;
					dc.OldValue = kvp.Value;
					cngs.Add(dc);
				}
				else if (dic2[kvp.Key] != dic1[kvp.Key])
				{
					PropertyChange dc = new PropertyChange();
					dc.Name = kvp.Key;
					dc.OldValue = kvp.Value;
					dc.NewValue = dic2[kvp.Key];
					cngs.Add(dc);
				}
			}
			foreach (var kvp in dic2)
			{
				if (!dic1.ContainsKey(kvp.Key))
				{
					DynamicPropertyChange dc = new DynamicPropertyChange();
					dc.Name = kvp.Key;
					dc.NewValue = kvp.Value;
					cngs.Add(dc);
				}
			}
			return cngs;
		}

		/// <summary>
		/// Names under which ParseShiFlags and ParsePropertyModified report and match share and
		/// group properties.
		/// </summary>
		public const String Property_ShareCaching = "Caching";
		public const String Property_ShareAbe = "ABE";
		public const String Property_ShareEncryption = "Encryption";
		public const String Property_ShareBranchCache = "BranchCache";
		public const String Property_ShareContinuousAvailability = "ShareCA";
		public const String Property_ShareSecurityDescriptor = "ShareSecurityDescriptor";
		public const String Property_ShareFlags = "ShareFlags";
		public const String Property_GroupMembers = "GroupMembers";

		public const String DeviceClassProperty = "Device class";
		public const String DeviceClassDescriptionProperty = "Device class description";
		public const String DeviceClassGuidProperty = "Device class GUID";
		public const String DeviceClassDriverDateProperty = "Driver date";

		/// <summary>
		/// Used by every security descriptor parse made through this instance.
		/// </summary>
		private IIdentityTranslator _translator;
		/// <summary>
		/// Equal to Globals.Sccr30 only when old descriptor values are SDDL rather than hex.
		/// </summary>
		private Version _prevVersion;
	}
}

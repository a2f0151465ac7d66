/*
 * Collects installed-software rows for Win32_Product and Win32_NonMSIProduct from a machine's
 * registry, which may be remote, and yields them as RecordBuilder records. Init must run first: it
 * copies three HKLM subtrees to local keys. CollectProducts then walks a machine-wide root built
 * from two of those copies, followed by each user hive that EnumUserHives can open, and enumerates
 * products under each ProductListing key. Machine-wide products get their InstalledFor list from
 * the Installer UserData copy, and per-user products get the hive owner's account name. GetData
 * then merges equal products into one record each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Security.AccessControl;
using System.ServiceProcess;
using Microsoft.Win32;
using EllaVan;
using EllaVan.Parsers;
using System.Security.Principal;
using SCMLib.HostImpl;
using SCMLib.Omits;
using SCMLib.Properties;
using SCMLib.StateInTime.Library.Common.Lock;
using SCMLib.StateInTime.Library.Common.Retry;
using SCMLib.TaskInfo.Version3;
using Ellavan.Registry;
using Ellavan.WSA.Common;
using SCMLib.Win32Api;
using SCMLib.DataCollecting.Common;

namespace SCMLib.DataCollecting
{
	/// <summary>
	/// Errors are reported through the base error handler as Software-namespace records, and
	/// ToString supplies the provider name used in those reports.
	/// </summary>
	internal class SoftwareInstallationRemovalProvider_New : RemoteRegistryCollectorProvider_New
	{
		public override string[] WMIClassList
		{
			get
			{
				return new string[]
				{
					"Win32_Product",
					"Win32_NonMSIProduct"
				};
			}
		}

		public override string NameSpace
		{
			get
			{
				return "Software";
			}
		}

		/// <summary>
		/// Only stores settings; registry keys are opened later in Init. Privileged access is used
		/// only when running as an agent.
		/// </summary>
		public SoftwareInstallationRemovalProvider_New(string aServerName, ErrorHandler aWriteDataErrorHandler, ErrorHandler aCollectDataErrorHandler, OmitCollectList aOmitListForCheckObject, WMISnapShot.SnapshotOptions snapshotOptions, ILock userHiveLock, ICancellationToken cancel) : base(aServerName, aWriteDataErrorHandler, aCollectDataErrorHandler, aOmitListForCheckObject, snapshotOptions.TempPath, cancel)
		{
			this._usePrivileges = ServerProcessor.IsAgent;
			this.identityTranslator = snapshotOptions.IdentityTranslator;
			this._local = snapshotOptions.IsLocal;
			this.userHiveLock = userHiveLock;
			this.softwareProviderSettings = snapshotOptions.SoftwareProviderSettings;
		}

		/// <summary>
		/// An omitted class yields a failed placeholder record, but collection still goes ahead.
		/// That placeholder is always tagged Win32_Product, whichever class matched.
		/// </summary>
		public override IEnumerable<RecordBuilder> GetData()
		{
			foreach (string text in this.WMIClassList)
			{
				if (base.IsObjMatchToOmit(text))
				{
					RecordBuilder recordBuilder = new RecordBuilder(this._serverName, "Software", "Win32_Product");
					recordBuilder.IsFailed = true;
					yield return recordBuilder;
				}
			}
			// Merges products with LinkedList.Find, which compares with the type's default
			// equality. If product A arrives once for user1 and once for user2, the first copy
			// becomes the node and user2 is appended to its InstalledFor, giving one record that
			// lists both users. A product whose InstalledFor is empty never enters the loop body,
			// so it is never added.
			LinkedList<Win32_ProductBase> linkedList = this.CollectProducts();
			LinkedList<Win32_ProductBase> linkedList2 = new LinkedList<Win32_ProductBase>();
			foreach (Win32_ProductBase win32_ProductBase in linkedList)
			{
				LinkedListNode<Win32_ProductBase> linkedListNode = linkedList2.Find(win32_ProductBase);
				foreach (string item in win32_ProductBase.InstalledFor)
				{
					if (linkedListNode != null && !linkedListNode.Value.InstalledFor.Contains(item))
					{
						linkedListNode.Value.InstalledFor.Add(item);
					}
					else if (linkedListNode == null)
					{
						linkedListNode = linkedList2.AddLast(win32_ProductBase);
					}
				}
			}
			using (LinkedList<Win32_ProductBase>.Enumerator enumerator2 = linkedList2.GetEnumerator())
			{
				while (enumerator2.MoveNext())
				{
					// Converts through Win32_Class to get a RecordBuilder, then marks the record
					// failed if the record itself matches the omit list.
					RecordBuilder product = (RecordBuilder)(Win32_Class)enumerator2.Current;
					product.IsFailed = this.IsObjMatchToOmit(product);
					yield return product;
				}
			}
			yield break;
		}

		/// <summary>
		/// Swaps the two hex digits of each byte of the GUID's byte array and joins the bytes as
		/// uppercase hex without dashes. ToByteArray stores the first three GUID fields
		/// little-endian, so a GUID starting 12345678 gives bytes 78 56 34 12. Swapping the digits
		/// makes them 87 65 43 21, so the string starts "87654321". The string is used as the
		/// subkey name under each user's Components key.
		/// </summary>
		private static string GetPackedGuidString(Guid aSid)
		{
			return BitConverter.ToString(Array.ConvertAll<byte, byte>(aSid.ToByteArray(), (byte b) => (byte)((int)b << 4 | (int)b >> 4))).Replace("-", string.Empty);
		}

		/// <summary>
		/// Takes a product code despite the parameter name. Returns the account names whose
		/// Installer UserData entry matches the product, or an empty array when no match is found.
		/// An empty result makes FillInstalledFor fall back to all users.
		/// </summary>
		private string[] FindUsersForProduct(string aSidStr)
		{
			WinAPIRegistryKeyBase winAPIRegistryKeyBase = null;
			try
			{
				// The product must have a subkey in one of the two copied lists, and that subkey
				// needs a non-empty Classes value.
				if (this.PROFILELIST != null && this.PROFILELIST.SubKeyExist(aSidStr))
				{
					winAPIRegistryKeyBase = this.PROFILELIST.OpenSubKeyBase(aSidStr, false);
				}
				else if (this.USERDATA != null && this.USERDATA.SubKeyExist(aSidStr))
				{
					winAPIRegistryKeyBase = this.USERDATA.OpenSubKeyBase(aSidStr, false);
				}
				else
				{
					return new string[0];
				}
				if (!winAPIRegistryKeyBase.ValueExists("Classes") || winAPIRegistryKeyBase.GetValue("Classes").ToString() == "")
				{
					return new string[0];
				}
				Guid guid;
				try
				{
					// An identifier that does not parse as a GUID cannot be packed, so it yields
					// no users instead of throwing.
					guid = new Guid(aSidStr);
				}
				catch
				{
					return new string[0];
				}
				List<string> r = new List<string>();
				if (this.REGISTRY_USER == null)
				{
					return new string[0];
				}
				// Each subkey of the UserData copy is named by a SID. A subkey without a
				// Components key is skipped.
				foreach (string text in this.REGISTRY_USER.GetSubKeyNames())
				{
					WinAPIRegistryKeyBase winAPIRegistryKeyBase2 = null;
					WinAPIRegistryKeyBase winAPIRegistryKeyBase3 = null;
					try
					{
						try
						{
							using (WinAPIRegistryKeyBase winAPIRegistryKeyBase4 = this.REGISTRY_USER.OpenSubKeyBase(text, false))
							{
								if (winAPIRegistryKeyBase4.SubKeyCount == 0 || !winAPIRegistryKeyBase4.SubKeyExist("Components"))
								{
									continue;
								}
								// Reopens the SID key and its Components child outside the probe's
								// using block. The finally below disposes both on every path,
								// including continue.
								winAPIRegistryKeyBase2 = this.REGISTRY_USER.OpenSubKeyBase(text, false);
								winAPIRegistryKeyBase3 = winAPIRegistryKeyBase2.OpenSubKeyBase("Components", false);
							}
						}
						catch (Exception e)
						{
							this.ReportProviderError(e, string.Format("subke {0} open failed", text));
							continue;
						}
						string key = SoftwareInstallationRemovalProvider_New.GetPackedGuidString(guid);
						try
						{
							if (!winAPIRegistryKeyBase3.SubKeyExist(key))
							{
								continue;
							}
							using (WinAPIRegistryKeyBase winAPIRegistryKeyBase5 = winAPIRegistryKeyBase3.OpenSubKeyBase(key, this.HKLM.LiteSam, false))
							{
								if (!winAPIRegistryKeyBase5.SubKeyExist("MSI"))
								{
									continue;
								}
								using (WinAPIRegistryKeyBase winAPIRegistryKeyBase6 = winAPIRegistryKeyBase5.OpenSubKeyBase("MSI", this.HKLM.LiteSam, false))
								{
									// Component entries are skipped. A SID counts only when its
									// MSI key matches the product key on ProductCode, Attributes,
									// ProductName and Persistent.
									if (Win32_ProductBase.IsProductComponent(winAPIRegistryKeyBase6))
									{
										continue;
									}
									if (winAPIRegistryKeyBase6.ValuesEqualsBase(winAPIRegistryKeyBase, new string[]
									{
										EllavanCommon.ProductCode,
										EllavanCommon.Attributes,
										EllavanCommon.ProductName,
										EllavanCommon.Persistent
									}))
									{
										// The LocalSystem SID is reported as all users. Any other
										// SID is resolved to an account name on the target server.
										r.Add((new SecurityIdentifier(text) == new SecurityIdentifier("S-1-5-18")) ? Resources.strAllUsers : Authorization.LookupAccountBySid(this._serverName, text));
									}
								}
							}
						}
						catch (Exception ee)
						{
							this.ReportProviderError(ee, string.Format("subkeyOpen {0}, {1} open failed", winAPIRegistryKeyBase3.Path, key));
							continue;
						}
						return r.ToArray();
					}
					finally
					{
						if (winAPIRegistryKeyBase3 != null)
						{
							winAPIRegistryKeyBase3.Dispose();
						}
						if (winAPIRegistryKeyBase2 != null)
						{
							winAPIRegistryKeyBase2.Dispose();
						}
					}
				}
			}
			finally
			{
				if (winAPIRegistryKeyBase != null)
				{
					winAPIRegistryKeyBase.Dispose();
				}
			}
			return new string[0];
		}

		/// <summary>
		/// Builds the message from the resource format, the exception text and the context. It is
		/// traced only when the error handler returns true.
		/// </summary>
		private void ReportProviderError(Exception eee, string message)
		{
			string aErrorMessage = string.Format(Resources.SoftwareInstallationRemovalProviderError, eee.Message, message);
			if (this._errorHandler(aErrorMessage, ServerInfoProvider.GetVaildErrorCodeFromException(eee), new RecordBuilder(this._serverName, "Software", "Win32_Product"), this.ToString()))
			{
				Tracer.TraceFormatInfo("{0}{1}, {2}", new object[]
				{
					Environment.NewLine,
					aErrorMessage,
					eee
				});
			}
		}

		/// <summary>
		/// The machine-wide entry is a wrapper tree, root → ProductListing → {"S-1-5-18": profile
		/// list copy, "Local_System_Account": old profile list copy}. This lets machine-wide keys
		/// go through the same OpenSubKeyBase("ProductListing") path as real user hives. Keys whose
		/// copy is null are simply left out.
		/// </summary>
		private LinkedList<Win32_ProductBase> CollectProducts()
		{
			LinkedList<Win32_ProductBase> linkedList = new LinkedList<Win32_ProductBase>();
			Dictionary<string, WinAPIRegistryKeyBase> dictionary = new Dictionary<string, WinAPIRegistryKeyBase>();
			if (this.PROFILELIST != null)
			{
				dictionary.Add("S-1-5-18", this.PROFILELIST);
			}
			if (this.USERDATA != null)
			{
				dictionary.Add("Local_System_Account", this.USERDATA);
			}
			WinAPIRegistryKeyFixedSubkeysWrapper_New winAPIRegistryKeyFixedSubkeysWrapper_New = new WinAPIRegistryKeyFixedSubkeysWrapper_New(dictionary);
			WinAPIRegistryKeyFixedSubkeysWrapper_New winAPIRegistryKeyFixedSubkeysWrapper_New2 = new WinAPIRegistryKeyFixedSubkeysWrapper_New(new Dictionary<string, WinAPIRegistryKeyBase>
			{
				{
					"ProductListing",
					winAPIRegistryKeyFixedSubkeysWrapper_New
				}
			});
			WinAPIRegistryKeyFixedSubkeysWrapper_New foreachRoot = winAPIRegistryKeyFixedSubkeysWrapper_New2;
			// The machine-wide root comes first, keyed by HKLM's name, followed lazily by user
			// hives. Each hive key is disposed when enumeration advances, so it is used only
			// inside this loop body.
			foreach (KeyValuePair<string, WinAPIRegistryKeyBase> keyValuePair in Enumerable.Repeat(new KeyValuePair<string, WinAPIRegistryKeyBase>(this.HKLM.Name, foreachRoot), 1).Concat(this.EnumUserHives()))
			{
				string key = keyValuePair.Key;
				WinAPIRegistryKeyBase value = keyValuePair.Value;
				string text;
				try
				{
					// A key matching the local-system string case-insensitively means all users.
					// If the SID lookup throws, the whole hive is skipped silently.
					text = ((string.Compare(key, EllavanCommon.NET_LOCAL_SYSTEM_ACCESS_STRONG, true) == 0) ? Resources.strAllUsers : Authorization.LookupAccountBySid(this._serverName, key));
				}
				catch
				{
					continue;
				}
				try
				{
					using (WinAPIRegistryKeyBase winAPIRegistryKeyBase = value.OpenSubKeyBase("ProductListing", false))
					{
						foreach (Win32_ProductBase win32_ProductBase in this.EnumProductsFromKey(winAPIRegistryKeyBase))
						{
							// All-users products get their owners looked up. Per-user products get
							// exactly the hive owner, replacing whatever the enumerator filled in.
							if (text == Resources.strAllUsers)
							{
								this.FillInstalledFor(win32_ProductBase);
							}
							else
							{
								win32_ProductBase.InstalledFor.Clear();
								win32_ProductBase.InstalledFor.Add(text);
							}
							linkedList.AddLast(win32_ProductBase);
						}
					}
				}
				catch (Exception e)
				{
					// Falls back to the raw key when the SID cannot be translated, so the error
					// report always has a name.
					string text2 = key;
					try
					{
						text2 = this.identityTranslator.Sid2Name(new SecurityIdentifier(key));
					}
					catch
					{
					}
					Tracer.TraceInfo(string.Format("{0}, {1}, {2}, {3}, {4}", new object[]
					{
						value.Path,
						value.SubKeyCount,
						key,
						text2,
						e.ToString()
					}));
					string aErrorMessage = string.Format(Resources.RegistryHiveLoadFail, text2, this._serverName, e.Message);
					this._errorHandler(aErrorMessage, ServerInfoProvider.GetVaildErrorCodeFromException(e), new RecordBuilder(this._serverName, "Software", "Win32_Product"), this.ToString());
				}
			}
			return linkedList;
		}

		/// <summary>
		/// Lazily yields all MSI products, then all non-MSI products, from the same key. Each
		/// enumerator gets an error callback that tags errors with its own class.
		/// </summary>
		private IEnumerable<Win32_ProductBase> EnumProductsFromKey(WinAPIRegistryKeyBase winAPIRegistryKeyProduct)
		{
			foreach (Win32_ProductBase win32_ProductBase in Win32_Product.EnumProducts(winAPIRegistryKeyProduct, new ErrorHandlerWithPredefinedProvider(this.HandleProductError), this._serverName))
			{
				yield return win32_ProductBase;
			}
			foreach (Win32_ProductBase win32_ProductBase2 in Win32_NonMSIProduct.EnumProducts(winAPIRegistryKeyProduct, new ErrorHandlerWithPredefinedProvider(this.HandleNonMsiProductError), this._serverName))
			{
				yield return win32_ProductBase2;
			}
			yield break;
		}

		private bool HandleCollectError(string aErrorMessage, int anErrorCode, string aTableOrClass)
		{
			return this._errorHandler(aErrorMessage, anErrorCode, new RecordBuilder(this._serverName, "Software", aTableOrClass), this.ToString());
		}

		public override string ToString()
		{
			return "Win32_Product, Win32_NonMSIProduct";
		}

		/// <summary>
		/// Releases the three local copies made in Init, then the base resources.
		/// </summary>
		protected override void Dispose(bool aDisposing)
		{
			if (this.PROFILELIST != null)
			{
				this.PROFILELIST.Dispose();
			}
			if (this.USERDATA != null)
			{
				this.USERDATA.Dispose();
			}
			if (this.REGISTRY_USER != null)
			{
				this.REGISTRY_USER.Dispose();
			}
			base.Dispose(aDisposing);
		}

		/// <summary>
		/// base.Init must run first, since it provides HKLM and Users. KEY_WOW64_64KEY makes later
		/// opens read the 64-bit registry view whatever the process bitness. Each subtree is copied
		/// only if it exists, and fields for missing subtrees stay null; every later use checks for
		/// that.
		/// </summary>
		public override void Init()
		{
			base.Init();
			this.HKLM.DefaultREGSAM |= REGSAM.KEY_WOW64_64KEY;
			this.Users.DefaultREGSAM |= REGSAM.KEY_WOW64_64KEY;
			if (this.HKLM.SubKeyExist("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList"))
			{
				this.PROFILELIST = SaveToFileRemoteSubkeyAndReopenItLocally(this.HKLM, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList", this._usePrivileges, this._serverName, true);
			}
			if (this.HKLM.SubKeyExist("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileListOld"))
			{
				this.USERDATA = SaveToFileRemoteSubkeyAndReopenItLocally(this.HKLM, "SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileListOld", this._usePrivileges, this._serverName, true);
			}
			if (this.HKLM.SubKeyExist("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData"))
			{
				this.REGISTRY_USER = SaveToFileRemoteSubkeyAndReopenItLocally(this.HKLM, "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData", this._usePrivileges, this._serverName, true);
			}
		}

		/// <summary>
		/// Reads the live ProfileList key, which stays open until enumeration ends. Excluded SIDs
		/// must match exactly, case-insensitively, and names ending in _CLASSES are dropped.
		/// </summary>
		private IEnumerable<KeyValuePair<string, WinAPIRegistryKeyBase>> EnumUserHives()
		{
			using (WinAPIRegistryKeyBase winAPIRegistryKeyBase2 = this.HKLM.OpenSubKeyBase("SOFTWARE\\Microsoft\\Windows NT\\CurrentVersion\\ProfileList", this.HKLM.LiteSam, false))
			{
				foreach (string subkeyName in (from key in winAPIRegistryKeyBase2.GetSubKeyNames()
				where !SoftwareInstallationRemovalProvider_New.ExcludedProfileSids.Contains(key, StringComparer.OrdinalIgnoreCase) && !key.ToUpper().EndsWith(SoftwareInstallationRemovalProvider_New.ClassesSuffix)
				select key))
				{
					string sid = subkeyName;
					WinAPIRegistryKeyBase subkey = null;
					try
					{
						try
						{
							// Retries the open with growing timeouts from the provider settings
							// and honours the cancellation token. If the last try fails, the error
							// is reported, subkey stays null and the SID is skipped.
							RetryHelper.ExecuteWithMultiplyingRetryTimeoutOnException(delegate
							{
								subkey = this.OpenUserHive(sid, winAPIRegistryKeyBase2);
							}, "Opening key for sid", this.softwareProviderSettings.GetUserRegistryKeyRetrySettings, this._cancel, null);
						}
						catch (Exception e)
						{
							string arg = sid;
							try
							{
								arg = this.identityTranslator.Sid2Name(new SecurityIdentifier(sid));
							}
							catch
							{
							}
							string message = string.Format(Resources.RegistryHiveLoadFail, arg, this._serverName, e.Message);
							if (this._errorHandler(message, ServerInfoProvider.GetVaildErrorCodeFromException(e), new RecordBuilder(this._serverName, "Software", "Win32_Product"), this.ToString()))
							{
								Tracer.TraceFormatInfo(string.Format("{0}{1},{2}, sid={3}", new object[]
								{
									Environment.NewLine,
									message,
									e,
									sid
								}));
							}
						}
						if (subkey != null)
						{
							// The caller must finish with the key before advancing, because the
							// finally disposes it on resume.
							yield return new KeyValuePair<string, WinAPIRegistryKeyBase>(sid, subkey);
						}
					}
					finally
					{
						if (subkey != null)
						{
							subkey.Dispose();
						}
					}
				}
			}
			yield break;
		}

		/// <summary>
		/// Returns null when the profile's NTUSER.DAT file does not exist.
		/// </summary>
		private WinAPIRegistryKeyBase OpenUserHive(string sid, WinAPIRegistryKeyBase profileListKey)
		{
			string text = null;
			WinAPIRegistryKeyBase winAPIRegistryKeyBase;
			// A hive not loaded under HKEY_USERS is read from the profile's NTUSER.DAT file. A
			// loaded one is saved from the live key and reopened locally.
			if (!this.Users.SubKeyExist(sid))
			{
				using (WinAPIRegistryKeyBase winAPIRegistryKeyBase2 = profileListKey.OpenSubKeyBase(sid, REGSAM.KEY_READ, false))
				{
					text = Path.Combine(winAPIRegistryKeyBase2.GetValue("profileImagePath").ToString(), "NTUSER.DAT");
				}
				if (!this.IsServerLocalhost)
				{
					// Remote paths go through the administrative drive share. For example,
					// C:\Users\x\NTUSER.DAT on server S becomes \\S\C$\Users\x\NTUSER.DAT.
					text = string.Format("\\\\{0}\\{1}", this._serverName, text.Replace(':', '$'));
				}
				if (!File.Exists(text))
				{
					return null;
				}
				// The shared lock serializes copying and opening hive files across providers that
				// share it.
				using (new AutoLock(this.userHiveLock))
				{
					winAPIRegistryKeyBase = CopyHiveFileToLocalTempAndOpenItLocally(RegistryHive.Users, this._usePrivileges, text, true, this._serverName);
				}
			}
			else
			{
				winAPIRegistryKeyBase = SaveToFileRemoteSubkeyAndReopenItLocally(this.Users, sid, this._usePrivileges, this._serverName, true);
			}
			return winAPIRegistryKeyBase;
		}

		/// <summary>
		/// If the lookup throws, the error is traced and InstalledFor is left exactly as the
		/// enumerator filled it. Otherwise the list is replaced, and an empty lookup result becomes
		/// the single all-users entry.
		/// </summary>
		private void FillInstalledFor(Win32_ProductBase aProduct)
		{
			string[] array = new string[0];
			try
			{
				array = this.FindUsersForProduct(aProduct.IdentifyingNumber);
			}
			catch (Exception e)
			{
				string str = string.Format(Resources.findUsersForProductFailed, aProduct.Name, this._serverName, e.Message);
				Tracer.TraceFormatInfo(string.Format("{0}{1},{2}", Environment.NewLine, str, e));
				return;
			}
			aProduct.InstalledFor.Clear();
			if (array.Length == 0)
			{
				aProduct.InstalledFor.Add(Resources.strAllUsers);
				return;
			}
			foreach (string item in array)
			{
				aProduct.InstalledFor.Add(item);
			}
		}

		private bool HandleNonMsiProductError(string aErrorMessage, int anErrorCode)
		{
			return this.HandleCollectError(aErrorMessage, anErrorCode, "Win32_NonMSIProduct");
		}

		private bool HandleProductError(string aErrorMessage, int anErrorCode)
		{
			return this.HandleCollectError(aErrorMessage, anErrorCode, "Win32_Product");
		}

		/// <summary>
		/// ProfileList subkeys ending with this suffix, compared after upper-casing, are not
		/// treated as user hives.
		/// </summary>
		private static readonly string ClassesSuffix = "_CLASSES";

		/// <summary>
		/// These are exact, case-insensitive matches, not prefixes.
		/// </summary>
		private static readonly string[] ExcludedProfileSids = new string[]
		{
			"S-1-5-21",
			"S-1-5-18",
			"S-1-5-19",
			"S-1-5-20"
		};

		/// <summary>
		/// Used only to turn SIDs into readable names in error messages.
		/// </summary>
		private readonly IIdentityTranslator identityTranslator;

		/// <summary>
		/// Shared lock held while a hive file is copied and opened.
		/// </summary>
		private readonly ILock userHiveLock;

		/// <summary>
		/// Local copy of HKLM ProfileList, or null when absent. Disposed in Dispose.
		/// </summary>
		private WinAPIRegistryKeyBase PROFILELIST;

		/// <summary>
		/// Local copy of HKLM ProfileListOld, or null when absent.
		/// </summary>
		private WinAPIRegistryKeyBase USERDATA;

		/// <summary>
		/// Local copy of the Installer UserData subtree, whose subkeys are per-SID. Null when
		/// absent, in which case FindUsersForProduct finds no users.
		/// </summary>
		private WinAPIRegistryKeyBase REGISTRY_USER;

		/// <summary>
		/// Supplies the retry settings for opening user registry keys.
		/// </summary>
		private readonly SoftwareProviderSettings softwareProviderSettings;
	}
}

/*
 * Reverts a recorded batch of Active Directory changes on a worker thread. ProcessChangeBatch
 * groups the batch by change type: objects recorded as added are deleted. Objects recorded as
 * removed are found among deleted objects, passed to an external rollback call, and then have
 * their saved properties written back. Modified objects go through three passes over their
 * attribute details: clear or rename, then move, then write old values. Every lookup finds the
 * object by a GUID filter, trying the domain root first and then the configuration and schema
 * containers. Outcomes go to the static completion callback and to the report form, and
 * StartProcessing polls the worker once a second so it can call CompleteReport.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.DirectoryServices;
using System.DirectoryServices.ActiveDirectory;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web.Security;
using Ellavan.ADA.Common;
using Ellavan.ADA.Common.Utils;
using Ellavan.Common.ActiveDirectory;
using Ellavan.Common.ActiveDirectory.DirectorySearch;
using ChangeType = Ellavan.ADA.AuditDataModel.ChangeType;

internal sealed class ActiveDirectoryChangeApplier
{
	/// <summary>
	/// Receives the change element, whether that element was handled successfully, and an error
	/// text that is empty on success.
	/// </summary>
	public delegate void ChangeCompletedHandler(ADChangeElem arrChangeInfo, bool bSuccess, string strErrMsg);

	/// <summary>
	/// Task context shared by every instance, so each constructor overwrites it; its DomainName
	/// feeds GetDomainParameters for every search root below.
	/// </summary>
	private static CTaskInfo m_TaskInfo { get; set; }

	/// <summary>
	/// Multicast callback raised once per element outcome; each raise site checks it for null
	/// first, so with no handlers outcomes are only traced.
	/// </summary>
	private static ChangeCompletedHandler attrChangeInfoCallback;

	/// <summary>
	/// Form that receives per-attribute detail messages and the final CompleteReport; only the
	/// two-argument constructor sets it, and ProcessADObject and UpdateADWithChange use it without
	/// a null check.
	/// </summary>
	private static ChangeReportForm _callerInstance;

	/// <summary>
	/// Created on first use in ProcessADObject; maps an attribute name to a linked attribute name
	/// that pass 1 also processes.
	/// </summary>
	private static KeyValueConfig m_LinkedAttributes;

	/// <summary>
	/// Cached forest schema, replaced in UpdateAttrPropertyValue whenever the object being written
	/// lies in a different domain than the cached schema's name.
	/// </summary>
	private static ActiveDirectorySchema m_activeDirectorySchema;

	/// <summary>
	/// Maps an LDAP error number to its text through the Windows LDAP client library.
	/// </summary>
	[DllImport("wldap32.dll", EntryPoint = "ldap_err2string")]
	private static extern string ldap_err2string(long err);

	/// <summary>
	/// Also stores the form that collects detail messages and is told when processing ends;
	/// ProcessADObject and the StartProcessing timer both need it set.
	/// </summary>
	public ActiveDirectoryChangeApplier(CTaskInfo taskInfo, ChangeReportForm objAD)
		: this(taskInfo)
	{
		_callerInstance = objAD;
	}

	/// <summary>
	/// Timer and worker thread are per instance, unlike the rest of the state; StartProcessing sets
	/// both and UpdateADWithChange reads them.
	/// </summary>
	System.Threading.Timer objTimer = null;
	System.Threading.Thread objThread = null;

	/// <summary>
	/// Stores the task info in static state and connects the shared connection cache to its domain;
	/// a failed connect propagates out of the constructor.
	/// </summary>
	public ActiveDirectoryChangeApplier(CTaskInfo taskInfo)
	{
		m_TaskInfo = taskInfo;

		try
		{
			fIdentity.Connect(taskInfo.DomainName);
		}
		finally { }
	}

	/// <summary>
	/// False during the first two passes over modified objects and true in the third, so
	/// ProcessADObject reports per-attribute successes only in the final pass; failures are
	/// reported in every pass.
	/// </summary>
	private static bool m_GlobalmodificationStatus = false;

	/// <summary>
	/// Connection cache shared by all instances; both CreateDirectoryEntry overloads read and reset
	/// its per-domain names when a built path cannot be reached.
	/// </summary>
	private static LdapConnectionCache fIdentity = new LdapConnectionCache();
	/// <summary>
	/// Shared cryptographic generator behind NextRandom.
	/// </summary>
	private static readonly RandomNumberGenerator random = RandomNumberGenerator.Create();

	/// <summary>
	/// Converts the GUID to string
	/// </summary>
	/// <param name="strGUID">GUID</param>
	/// <returns></returns>
	public static string GuidToEscapedHex(string strGUID)
	{
		string strOctectString, strBinaryString;
		byte[] binGUID;
		// The Guid constructor throws FormatException for text that is not a GUID.
		System.Guid objGUID = new Guid(strGUID);
		// ToByteArray returns the bytes in the GUID's in-memory order, so the first three groups
		// come out reversed: for 00112233-4455-6677-8899-aabbccddeeff the bytes begin 33 22 11 00
		// 55 44 77 66 and then run 88 99 aa bb cc dd ee ff unchanged.
		binGUID = objGUID.ToByteArray();
		strOctectString = string.Empty;

		// Each of the 16 bytes adds a lookup prefix followed by the byte formatted with a lookup
		// format string, in byte order.
		foreach (byte b in binGUID)
		{
			strOctectString += StringLookup.fi(2068679867) + b.ToString(StringLookup.fi(2068679884));
		}
		strBinaryString = strOctectString;
		return strBinaryString;
	}

	public static void AddCompletionCallback(ChangeCompletedHandler handler)
	{
		// Lock-free add. The handler is combined with the value last seen and published only if
		// the field still holds that value. If another thread changed the field meanwhile,
		// CompareExchange returns the newer delegate and the loop retries from it, so no
		// concurrent add or remove is lost.
		ChangeCompletedHandler current = attrChangeInfoCallback;
		ChangeCompletedHandler original;
		do
		{
			original = current;
			ChangeCompletedHandler combined = (ChangeCompletedHandler)Delegate.Combine(original, handler);
			current = Interlocked.CompareExchange(ref attrChangeInfoCallback, combined, original);
		} while (current != original);
	}

	public static void RemoveCompletionCallback(ChangeCompletedHandler handler)
	{
		// Same retry loop as AddCompletionCallback, using Delegate.Remove, which drops the last
		// matching occurrence and leaves the delegate unchanged when the handler is absent.
		ChangeCompletedHandler current = attrChangeInfoCallback;
		ChangeCompletedHandler original;
		do
		{
			original = current;
			ChangeCompletedHandler reduced = (ChangeCompletedHandler)Delegate.Remove(original, handler);
			current = Interlocked.CompareExchange(ref attrChangeInfoCallback, reduced, original);
		} while (current != original);
	}

	/// <summary>
	/// Create directory searcher based on root dir entry
	/// and search filter
	/// </summary>
	/// <param name="deParent">Parent directory entry</param>
	/// <param name="strFilter">Search filter</param>
	/// <param name="bTombstone">Search deleted object flag</param>
	/// <returns></returns>
	static SearchResult GetSearchResult(DirectoryEntry deParent, string strFilter, bool bTombstone)
	{
		// The searcher comes from the shared connection factory and is disposed on return; the
		// SearchResult it yields stays usable afterwards.
		using (DirectorySearcher objSearch = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(deParent, strFilter))
		{
			// With Tombstone set, deleted objects can match too; FindOne returns the first hit or
			// null when nothing matches.
			objSearch.Tombstone = bTombstone;

			SearchResult objResult = objSearch.FindOne();

			return objResult;
		}
	}

	/// <summary>
	/// Creates directory entry based on domain FQDN name
	/// and object distinguished name
	/// </summary>
	/// <param name="strDomainFQDN">Domain name</param>
	/// <param name="strDomRelDN">Object name</param>
	/// <returns></returns>
	static DirectoryEntry CreateDirectoryEntry(string strDomainFQDN, string strDomRelDN)
	{
		DistinguishedName.GetDomainFqdnName(strDomainFQDN);
		StringBuilder strDN = new StringBuilder();
		// The first slot receives strDomRelDN and the second strDomainFQDN, the same slots the
		// one-argument overload fills with the cached domain name and the object name;
		// GetSearchResult passes a server name as strDomRelDN and a distinguished name as
		// strDomainFQDN.
		strDN.AppendFormat(StringLookup.fi(2068679925), strDomRelDN, strDomainFQDN);

		// When the path cannot be reached, the cache's domain name is updated from strDomRelDN,
		// but the entry is still opened on the path built above.
		if (!DirectoryEntryHelper.PathExists(strDN.ToString()))
		{
			System.Diagnostics.Trace.TraceInformation(string.Format(StringLookup.fi(2068679918), strDomRelDN));
			fIdentity.SetDomainName(strDomRelDN);
		}
		DirectoryEntry objDE = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(strDN.ToString());
		return objDE;
	}

	static DirectoryEntry CreateDirectoryEntry(string strObjectName)
	{

		string strDomainFQDN = DistinguishedName.GetDomainFqdnName(strObjectName);

		StringBuilder strDN = new StringBuilder();
		// First try uses the cache's current name for the object's domain plus the escaped object
		// name.
		strDN.AppendFormat(StringLookup.fi(2068679925), fIdentity.GetDomainName(strDomainFQDN), DistinguishedName.Escape(strObjectName));

		// If that path does not exist, the cache entry for the domain is reset and the path is
		// rebuilt from the refreshed name and the object name as given, without escaping; no
		// second existence check is made before opening.
		if (!DirectoryEntryHelper.PathExists(strDN.ToString()))
		{
			System.Diagnostics.Trace.TraceInformation(string.Format(StringLookup.fi(2068679918), fIdentity.GetDomainName(strDomainFQDN)));

			fIdentity.SetDomainName(strDomainFQDN);

			strDN.Remove(0, strDN.Length);
			strDN.AppendFormat(StringLookup.fi(2068679925), fIdentity.GetDomainName(strDomainFQDN), strObjectName);
			System.Diagnostics.Trace.TraceInformation(string.Format(StringLookup.fi(2068679688)));
		}
		DirectoryEntry objDE = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectoryEntry(strDN.ToString());
		return objDE;
	}


	/// <summary>
	/// Gets the object data
	/// </summary>
	/// <param name="strObjName">Object distringuished name</param>
	/// <param name="bTombstone">If bTombstone is true object could be deleted</param>
	/// <returns></returns>
	static SearchResult GetADObject(string strObjName, bool bTombstone, string ldappath)
	{
		string strSchemaDN = string.Empty, strConfDN = string.Empty;
		// GetDomainParameters fills both strings from the task's domain; the second one is used as
		// the search root, and strObjName is passed through as the whole LDAP filter.
		AD_Utils.GetDomainParameters(m_TaskInfo.DomainName, ref strConfDN, ref strSchemaDN);
		SearchResult srDomainNC = GetSearchResult(strSchemaDN, strObjName, bTombstone, ldappath);
		SearchResult objResult = srDomainNC;
		return objResult;
	}

	/// <summary>
	/// Gets the object data
	/// </summary>
	/// <param name="strDomainName">Domain name</param>
	/// <param name="strObjName">Distringuished object name</param>
	/// <param name="bTombstone">If true - we looking for deleted object</param>
	/// <param name="ldappath">Ldap path for object</param>
	/// <returns></returns>
	static SearchResult GetSearchResult(string strDomainName, string strObjName, bool bTombstone, string ldappath)
	{
			// Without a server path the root is opened through the connection cache; with one,
			// ldappath fills the host slot of the two-argument CreateDirectoryEntry. Either way
			// the root entry is disposed once the single search returns.
			if (String.IsNullOrEmpty(ldappath))
			{
				using (DirectoryEntry deParent = CreateDirectoryEntry(strDomainName))
				{
				SearchResult srtemp = GetSearchResult(deParent, strObjName, bTombstone);
				return srtemp;
				}
			 }
			else
			{
				using (DirectoryEntry deParent = CreateDirectoryEntry(strDomainName, ldappath))
				{
				SearchResult srtemp = GetSearchResult(deParent, strObjName, bTombstone);
				return srtemp;
				}

			}

	}

	/// <summary>
	/// Gets the object data by the object GUID
	/// </summary>
	/// <param name="objAD">ADChangeElem object</param>
	/// <param name="bTombstone">If true bTombstone is true object could be deleted</param>
	/// <returns></returns>
	static SearchResult GetADObject(ADChangeElem objAD, bool bTombstone, string ldappath)
	{
		System.Diagnostics.Trace.TraceInformation(string.Format(StringLookup.fi(2068679738), objAD.strObjectPath));
		// Matching on the object's GUID keeps the lookup valid even after the renames and moves
		// done by the modification passes.
		string strFilter = StringLookup.fi(2068679767) + ActiveDirectoryChangeApplier.GuidToEscapedHex(objAD.strObjectGuid) + StringLookup.fi(2068679746);
		// The domain root from GetDomainParameters is tried first, then the configuration
		// container, then the schema container; each is tried only when the previous one found
		// nothing, and all three use the same tombstone flag and server path.
		SearchResult objResult = GetADObject(strFilter, bTombstone, ldappath);
		if (objResult == null)
		{
			objResult = GetSearchResult(objAD.m_RepHeader.configurationDN, strFilter, bTombstone, ldappath);
		}
		if (objResult == null)
		{
			objResult = GetSearchResult(objAD.m_RepHeader.schemaDN, strFilter, bTombstone, ldappath);
		}
		if (objResult == null)
		{
			System.Diagnostics.Trace.TraceInformation(string.Format(StringLookup.fi(2068679754), objAD.strObjectPath));
		}

		return objResult;
	}

	/// <summary>
	/// Rollback added operation
	/// </summary>
	/// <param name="objAD">ADChangeElem object</param>
	static void RollbackAdded(ADChangeElem objAD)
	{
		SearchResult objResult = null;
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068679777));

		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680073), objAD.strObjectPath, objAD.strObjectPath_New);

		try
		{
			// Only live objects are searched here, through the cached domain connection.
			objResult = GetADObject(objAD, false, null);

			if (objResult != null)
			{
				string strPath = (string)objResult.Properties[StringLookup.fi(2068680152)][0];
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680176), strPath);

				// DeleteTree removes the object together with everything beneath it; a failure
				// here or in the search ends in the catch and is reported as a failure through the
				// callback.
				DirectoryEntry de = objResult.GetDirectoryEntry();
				de.DeleteTree();
				de.CommitChanges();

				// Success is reported only after the deletion has committed.
				if (attrChangeInfoCallback != null)
					attrChangeInfoCallback(objAD, true, string.Empty);
			}
			else
			{
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680172));

				ReportObjectNotFound(objAD);
			}
		}
		catch (Exception exc)
		{
			System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068679944), exc.ToString());
			if (attrChangeInfoCallback != null)
			{
				attrChangeInfoCallback(objAD, false, exc.Message);
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680027));
			}

		}
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680050));
	}

	/// <summary>
	/// Rolling back of attribute changes of an existing object
	/// </summary>
	/// <param name="objAD">ADChangeElem object</param>
	static System.DirectoryServices.SearchResult RollbackRemoved(ADChangeElem objAD, int nDeepState)
	{
		// Returns the result that located the object, or null when it was not found or the search
		// or pass threw; ProcessChangeBatch uses null to skip the later passes for that element.
		// Attribute-level errors are caught inside ProcessADObject and leave the result non-null.
		SearchResult objResult = null;
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680325) + nDeepState.ToString());
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680073), objAD.strObjectPath, objAD.strObjectPath_New);
		try
		{
			objResult = GetADObject(objAD, false, null);
			if (objResult != null)
			{
				string strPath = (string)objResult.Properties[StringLookup.fi(2068680152)][0];
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680176), strPath);

				DirectoryEntry de = objResult.GetDirectoryEntry();
				// Runs the pass picked by nDeepState on the live entry: 1 clears or renames, 2
				// moves, 3 writes old values.
				ProcessADObject(de, objAD, nDeepState);
			}
			else
			{
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680172));
				ReportObjectNotFound(objAD);
			}
		}
		catch (Exception exc)
		{
			objResult = null;
			System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680400), exc.ToString());
			if (attrChangeInfoCallback != null)
			{
				attrChangeInfoCallback(objAD, false, exc.Message);
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680027));
			}
		}
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680430));
		return objResult;
	}

	/// <summary>
	/// If the attribute is present, only its first value is replaced, by the whole unsplit text. If
	/// it is absent, the text is split on ';' and each piece is added as its own value, so a;b
	/// yields the values a and b. Failures are traced and swallowed, and nothing is committed here.
	/// </summary>
	static void UpdateConcatAttrValue(DirectoryEntry objDE, string strAttrName, string strAttrValue)
	{
		Exception exAttrOp = null;
		if (objDE.Properties.Contains(strAttrName))
		{
			try
			{
				objDE.Properties[strAttrName][0] = strAttrValue;
			}
			catch (Exception exc)
			{
				exAttrOp = exc;
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680252), new object[] { strAttrName, strAttrValue, exAttrOp.Message });
			}
		}
		else
		{
			try
			{
				string[] arrValues = strAttrValue.Split(';');
				foreach (string strValue in arrValues)
					objDE.Properties[strAttrName].Add(strValue);
			}
			catch (Exception exc)
			{
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680252), new object[] { strAttrName, strAttrValue, exc.Message });
			}
		}
	}

	static DirectoryEntry GetDestinationDirectoryEntry()
	{
		string strDomainFQDN = string.Empty, strSchemaDN = string.Empty;
		// Argument order differs from GetADObject: here the second output is the name opened as
		// the destination root.
		AD_Utils.GetDomainParameters(m_TaskInfo.DomainName, ref strSchemaDN, ref strDomainFQDN);
		// The returned entry belongs to the caller.
		DirectoryEntry deDest = CreateDirectoryEntry(strDomainFQDN);
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680319) + m_TaskInfo.DomainName);
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680296) + strDomainFQDN);
		return deDest;
	}

	static string GetStringListFromArray(ADChangeElem objAD, string strAttrName, string strAttributeGUIDName)
	{
		string strListFromArray;
		using (DirectoryEntry deSchema = CreateDirectoryEntry(objAD.m_RepHeader.schemaDN))
		{
			// Searches the schema container with a filter built around strAttrName and loads only
			// strAttributeGUIDName.
			DirectorySearcher dsAttrLink = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(deSchema, StringLookup.fi(2068680605) + strAttrName + StringLookup.fi(2068679746));
			dsAttrLink.PropertiesToLoad.Add(strAttributeGUIDName);
			SearchResult res = dsAttrLink.FindOne();
			strListFromArray = string.Empty;
			// Each value is followed by a lookup separator, then the last character of the joined
			// text is removed. No match (null result) or no values (Remove(-1) on an empty string)
			// throws; UpdateADObjectSecurity catches that and takes its fallback branch.
			foreach (object obj in res.Properties[strAttributeGUIDName])
			{
				strListFromArray += System.Convert.ToString(obj) + StringLookup.fi(2068680590);
			}
			strListFromArray = strListFromArray.Remove(strListFromArray.Length - 1);
			return strListFromArray;
		}
	}

	static SearchResult WriteBackADObject(ADChangeElem objAD)
	{
		SearchResult objResult = null;
		string strFirstName = string.Empty, strFirstValue = string.Empty, strObjectPath = string.Empty;
		bool blnAttrListFound = false;

		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680630));
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680073), objAD.strObjectPath, objAD.strObjectPath_New);
		try
		{
			// A tombstone search, so the object recorded as removed is found among deleted
			// objects.
			objResult = GetADObject(objAD, true, null);

			if (objResult != null)
			{
				// The server part of the found entry's path goes to the rollback call and serves
				// as the server for the lookups after it, keeping them on one server.
				strFirstName = GetServerName(objResult);
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680669) + strFirstName);

				strObjectPath = (string)objResult.Properties[StringLookup.fi(2068680152)][0];
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680176), strObjectPath);

				// The target container is the parent of the saved object name when the saved table
				// holds it; otherwise it comes from a property of the found entry.
				blnAttrListFound = objAD.htRWObjProps.Contains(StringLookup.fi(2068680152));

				if (blnAttrListFound)
				{
					DistinguishedName objDN = new DistinguishedName(((ADProp)objAD.htRWObjProps[StringLookup.fi(2068680152)]).m_value);
					strFirstValue = objDN.Parent.FullName;
					System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680689), strFirstValue);
				}
				else
				{
					strFirstValue = (string)objResult.Properties[StringLookup.fi(2068680448)][0];
					System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680506), strFirstValue);
				}

				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678806));

				int hResult = 0;
				// Objects of one lookup type use the shared-folder rollback variant, which also
				// needs the saved share property; a non-zero result throws at once.
				if (objAD.strObjectType.Equals(StringLookup.fi(2068678796), StringComparison.OrdinalIgnoreCase))
				{
					ADProp objShare = (ADProp)objAD.htRWObjProps[StringLookup.fi(2068678833)];
					try
					{
						hResult = Singleton<AddumperCallerSingleton>.Instance.RollbackRemoveOperationForSharedFolder2(strObjectPath, strFirstValue, objShare.m_value, strFirstName);
						if (hResult != 0)
						{
							System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678819) + hResult);
							throw new Exception(StringLookup.fi(2068678865) + hResult);
						}
					}
					catch (Exception exc)
					{
						// When the element carries no saved properties at all, the error is
						// wrapped in a new exception with a lookup message; otherwise it is
						// rethrown as is. Either way it ends in the outer catch.
						if (objAD.htRWObjProps.Count == 0 && objAD.htObjProps.Count == 0)
						{
							System.Diagnostics.Trace.TraceWarning(StringLookup.fi(2068678890));
							throw new Exception(StringLookup.fi(2068678741), exc);
						}
						else
							throw;
					}
				}
				else
				{
					System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068679096));
					// Other objects use the general rollback call, whose result is checked only
					// after the wait below.
					hResult = Singleton<AddumperCallerSingleton>.Instance.RollbackRemoveOperation2(strObjectPath, strFirstValue, strFirstName);
					System.Diagnostics.Trace.TraceInformation(string.Format(StringLookup.fi(2068679125), hResult));
					SearchResult objRestored = null;
					var productCode = EllavanLists.FileFolderOperations.GetProviderProductCode();

					// The wait limit in seconds comes from the provider's registry settings.
					var resolveTimeOut = Shared_Methods.GetProviderRegistryValue(productCode, StringLookup.fi(2068679143), StringLookup.fi(2068678919));
					int nResolveTimeOut = Convert.ToInt32(resolveTimeOut);

					int nCntr = 0;

						// Polls once per second for the restored live object on the same server. A
						// limit of 5 gives up to 6 searches and 6 seconds of sleep, and nCntr ends
						// as the number of failed tries, or 6 if the object never appears. Not
						// finding it is only traced.
						for (nCntr = 0; nCntr <= nResolveTimeOut; nCntr++)
						{
							objRestored = GetADObject(objAD, false, strFirstName);
							if (objRestored == null)
							{
								Thread.Sleep(1000);
							}
							else
								break;
						}

					System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678924) + resolveTimeOut + StringLookup.fi(2068678957) + nCntr + StringLookup.fi(2068678992) + ((objRestored == null) ? StringLookup.fi(2068679038) : StringLookup.fi(2068678991)));

				}

				// A non-zero result fails the element: code 68 gets a dedicated localized message,
				// and any other code is turned into LDAP error text.
				if (hResult != 0)
				{
					if (hResult == 68)
						throw new Exception(LocalizedResources.tk());
					System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678819) + hResult);
					throw new Exception(LdapErrToString.GetError((long)hResult));
				}
			}
			else
			{
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680172));
				ReportObjectNotFound(objAD);
			}
		}
		catch (Exception exc)
		{
			// On failure null is returned, so ProcessChangeBatch skips the property write-back for
			// this element. On success the tombstone search result is returned, not the restored
			// object.
			objResult = null;
			System.Diagnostics.Trace.TraceError(StringLookup.fi(2068679013), exc.ToString());
			if (attrChangeInfoCallback != null)
			{
				attrChangeInfoCallback(objAD, false, exc.Message);
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680027));
			}
		}
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068679347));
		return objResult;
	}

	/// <summary>
	/// Restores the saved attribute values of a written back object
	/// </summary>
	/// <param name="objAD">ADChangeElem object</param>
	static void UpdateADObjectSecurity(ADChangeElem objAD, string strLdapPath)
	{
		SearchResult objResult = null;
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068679361) + strLdapPath);

		try
		{
			// strLdapPath is the server name taken from the tombstone result, so the live object
			// is looked up on that server.
			objResult = GetADObject(objAD, false, strLdapPath);

			if (objResult != null)
			{
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068679182));
				DirectoryEntry deParent = null;

				string strPath = (string)objResult.Properties[StringLookup.fi(2068680152)][0];
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680176), strPath);
				 deParent = objResult.GetDirectoryEntry();
				int n = 0;
				// All saved properties are applied twice. A property whose commit failed with a
				// tolerated error in the first round gets another attempt after the others are in
				// place.
				while (n < 2)
				{
					IEnumerator enCurAttr = objAD.htRWObjProps.GetEnumerator();
					while (enCurAttr.MoveNext())
					{
						DictionaryEntry curEntry = (DictionaryEntry)enCurAttr.Current;

						// Get Attribute Name from current entry
						ADProp objCurAttr = (ADProp)curEntry.Value;
						if (n == 1)
						{
							if (objCurAttr.m_name == StringLookup.fi(2068679212))
								System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068679261) + objCurAttr.m_name + StringLookup.fi(2068679282) + objCurAttr.m_value);
						}

						// The membership-like property goes through UpdateMemberAttrValue, which
						// invokes a directory method per value; no CommitChanges follows for it
						// here.
						if (string.Compare(objCurAttr.m_name, StringLookup.fi(2068679266), StringComparison.OrdinalIgnoreCase) == 0)
							UpdateMemberAttrValue(deParent, objCurAttr);
						else
						{
							UpdateAttrPropertyValue(deParent, objCurAttr.m_name, objCurAttr.m_value);
							try
							{
								// Every other property commits on its own, so a failure is tied to
								// that one property.
								deParent.CommitChanges();
							}
							catch (DirectoryServicesCOMException dex)
							{
								System.Diagnostics.Trace.TraceError(dex.Message);
								// For three specific COM error codes, the entry is reopened from
								// the search result, which drops the staged value, and the loop
								// continues. Any other error aborts the element through the outer
								// catch.
								if (dex.ErrorCode == -2147016651 || dex.ErrorCode == -2147024865 || dex.ErrorCode == -2147016682)
								{
									deParent = objResult.GetDirectoryEntry();
								}
								else
								{
									System.Diagnostics.Trace.TraceError(StringLookup.fi(2068679575) + objCurAttr.m_name + StringLookup.fi(2068679282) + objCurAttr.m_value);
									throw;
								}
							}
						}
					}

					n++;
				}

				bool bAdmSetChanged = false;

				// The extra step below runs only when one property of the restored object holds
				// one of two specific values.
				if (deParent.Properties.Contains(StringLookup.fi(2068679552)))
				{
					System.DirectoryServices.PropertyValueCollection pvc = deParent.Properties[StringLookup.fi(2068679552)];
					bAdmSetChanged = 805306368 == System.Convert.ToInt32(pvc.Value) ||
									 805306369 == System.Convert.ToInt32(pvc.Value);
				}

				if (bAdmSetChanged)
				{
					try
					{
						// 512 is the default number passed to the invoked method; a saved property
						// overrides it, and int.TryParse sets it to 0 when the saved text is not a
						// number.
						int nRID = 512;
						if (objAD.htRWObjProps.ContainsKey(StringLookup.fi(2068679613)))
						{
							ADProp objADProp = (ADProp)objAD.htRWObjProps[StringLookup.fi(2068679613)];
							int.TryParse(objADProp.m_value, out nRID);
						}

						System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068679634));

						String strTest = null;
						// Generated password, used only by the fallback invocations below.
						string strNewSid = GenerateNewPassword();
						try
						{
							// The lookup result picks the branch. If the lookup throws, or it
							// returns the first lookup value, one invocation is tried and, on
							// failure, retried after the password invocation. For the second value
							// both invocations always run, and any other value does nothing.
							strTest = GetStringListFromArray(objAD, StringLookup.fi(2068679670), StringLookup.fi(2068679652));
						}
						catch (Exception exc)
						{
							System.Diagnostics.Trace.TraceError(StringLookup.fi(2068679442),
																exc.ToString(), exc.StackTrace);
							try
							{
								deParent.Invoke(StringLookup.fi(2068679519), StringLookup.fi(2068679613), nRID);
								deParent.CommitChanges();
							}
							catch (Exception exSid)
							{
								System.Diagnostics.Trace.TraceError(StringLookup.fi(2068679493),
																	exSid.ToString(), exSid.StackTrace);
								deParent.Invoke(StringLookup.fi(2068677788), strNewSid);
								deParent.Invoke(StringLookup.fi(2068679519), StringLookup.fi(2068679613), nRID);
								deParent.CommitChanges();
							}

						}
						if (String.Compare(strTest, StringLookup.fi(2068677770), StringComparison.OrdinalIgnoreCase) == 0)
						{
							try
							{
								deParent.Invoke(StringLookup.fi(2068679519), StringLookup.fi(2068679613), nRID);
								deParent.CommitChanges();
							}
							catch (Exception exSid)
							{
								System.Diagnostics.Trace.TraceError(StringLookup.fi(2068677810),
																	exSid.ToString(), exSid.StackTrace);
								deParent.Invoke(StringLookup.fi(2068677788), strNewSid);
								deParent.Invoke(StringLookup.fi(2068679519), StringLookup.fi(2068679613), nRID);
								deParent.CommitChanges();
							}
						}
						else if (String.Compare(strTest, StringLookup.fi(2068677837), StringComparison.OrdinalIgnoreCase) == 0)
						{
							deParent.Invoke(StringLookup.fi(2068677788), strNewSid);
							deParent.Invoke(StringLookup.fi(2068679519), StringLookup.fi(2068679613), nRID);
							deParent.CommitChanges();
						}

					}
					catch (Exception exSid)
					{
						// Errors in this step are only traced, so the element is still reported as
						// a success.
						System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068677877) + exSid.ToString());
					}
				}

				if (attrChangeInfoCallback != null)
					attrChangeInfoCallback(objAD, true, string.Empty);
			}
			else
			{
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068677650));
				ReportObjectNotFound(objAD);
			}
		}
		catch (Exception exc)
		{
			System.Diagnostics.Trace.TraceError(StringLookup.fi(2068677693), exc.ToString());
			if (attrChangeInfoCallback != null)
			{
				attrChangeInfoCallback(objAD, false, exc.Message);
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068680027));
			}
		}

		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068677749));
	}

	static string GenerateNewPassword()
	{
		// Builds a 14-character password: 11 characters from Membership.GeneratePassword with at
		// least one non-alphanumeric, plus three inserted characters. Because NextRandom excludes
		// its upper bound, the inserts come from '0'..'8', 'a'..'y' and 'A'..'Y'.
		StringBuilder sb;
		char nonAlphanumericChar = (char)NextRandom(48, 57);
		char capitalAlphaChar = (char)NextRandom(65, 90);
		char smallAlphaChar = (char)NextRandom(97, 122);

		sb = new StringBuilder(16);
		sb.Append(Membership.GeneratePassword(11, 1));

		foreach (char c in new char[] { nonAlphanumericChar, smallAlphaChar, capitalAlphaChar })
		{
			// Each insert goes to an index from 0 to 9 of the growing text. With positions 3, 0
			// and 9, the digit lands at 3, the small letter then at 0 (shifting the digit to 4),
			// and the capital at 9.
			int pos = NextRandom(0, 10);
			sb.Insert(pos, c);
		}
		return sb.ToString();
	}

	private static int NextRandom(int minValue, int maxValue)
	{
		// Four random bytes form an unsigned value that is reduced modulo the range width, giving
		// minValue up to maxValue - 1: NextRandom(0, 10) with the value 1234567 returns 7. Equal
		// bounds cause a division by zero.
		byte[] buffer = new byte[4];
		random.GetBytes(buffer);
		uint value = BitConverter.ToUInt32(buffer, 0);
		return minValue + (int)(value % (uint)(maxValue - minValue));
	}

	private static void UpdateMemberAttrValue(DirectoryEntry deParent, ADProp objADAttrProp)
	{
		string[] arrAttrValues = new string[] { };

		// Each ';'-separated value is unescaped and opened as an entry, and its path is passed to
		// a directory method invoked on the parent. COM and invocation errors for one value are
		// traced and the next value is tried; other exceptions propagate.
		arrAttrValues = objADAttrProp.m_value.Split(';');

		foreach (string strAttrValue in arrAttrValues)
		{
			try
			{
				deParent.Invoke(StringLookup.fi(2068678067), CreateDirectoryEntry(CharacterEscaper.UnescapeString(strAttrValue)).Path);
			}
			catch (DirectoryServicesCOMException exc)
			{
				System.Diagnostics.Trace.TraceError(string.Format(StringLookup.fi(2068678073), exc.ToString()));
			}
			catch (System.Reflection.TargetInvocationException exc)
			{
				System.Diagnostics.Trace.TraceError(string.Format(StringLookup.fi(2068678073), exc.ToString()));
			}
		}
	}

	private static void ReportObjectNotFound(ADChangeElem objAD)
	{
		// Reports a missing object as a failure with a localized message; without a callback it is
		// only traced.
		System.Diagnostics.Trace.TraceInformation(LocalizedResources.ri());
		if (attrChangeInfoCallback != null)
		{
			attrChangeInfoCallback(objAD, false, LocalizedResources.ri());
			System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678104));
		}
	}

	private static string GetServerName(SearchResult objResult)
	{
		string strServer;

		int nStartPos;

		int nEndPos;
		// Returns null when the result has no entry, empty when either marker is missing, and
		// otherwise the text between the markers. The text starts two characters past where the
		// first marker begins, so a marker at index 4 makes it start at 6. It ends at the first
		// occurrence of the second marker in what remains.
		if (objResult.GetDirectoryEntry() == null)
			return null;

		string Path = objResult.GetDirectoryEntry().Path;
		nStartPos = Path.IndexOf(StringLookup.fi(2068678114));
		if (nStartPos != -1)
		{
			Path = Path.Substring((nStartPos + 2));
		}
		else
		{
			strServer = string.Empty;
			return strServer;
		}
		nEndPos = Path.IndexOf(StringLookup.fi(2068678123));
		if (nEndPos != -1)
		{
			Path = Path.Substring(0, nEndPos);
		}
		else
		{
			strServer = string.Empty;
			return strServer;
		}
		strServer = Path;
		return strServer;
	}

	private static void AddGroupMember(string strGroupPath, string strMemberPath)
	{
		try
		{
			System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068677926) + strMemberPath + StringLookup.fi(2068677973) + strGroupPath);
			DirectoryEntry deGroup = CreateDirectoryEntry(strGroupPath);
			// Current members are read page by page so large groups are checked completely. An
			// existing member is left alone; otherwise it is added and committed. COM errors are
			// traced and swallowed, while other exceptions propagate.
			PagedPropertyResults members = new PagedPropertyResults();
			members.LoadPropertyPages(deGroup, StringLookup.fi(2068679266));
			if (members.ContainsValue(strMemberPath))
			{
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068677954));
				deGroup.Close();
				return;
			}
			deGroup.Properties[StringLookup.fi(2068679266)].Add(strMemberPath);
			deGroup.CommitChanges();
			deGroup.Close();
			System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678001));
		}
		catch (DirectoryServicesCOMException exc)
		{
			System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068677994) + strMemberPath + StringLookup.fi(2068677973) + strGroupPath + StringLookup.fi(2068678277) + exc.Message);
		}
	}

	private static void ToggleMemberValue(DirectoryEntry deParent, string strMember)
	{
		// Flips one membership value: if it is present after unescaping it is removed, otherwise
		// it is added. Changes are only staged; the caller commits.
		PagedPropertyResults members = new PagedPropertyResults();
		members.LoadPropertyPages(deParent, StringLookup.fi(2068679266));
		strMember = CharacterEscaper.UnescapeString(strMember);
		if (members.ContainsValue(strMember))
		{
			deParent.Properties[StringLookup.fi(2068679266)].Remove(strMember);
		}
		else
		{
			deParent.Properties[StringLookup.fi(2068679266)].Add(strMember);
		}
	}

	private static void UpdateADAttributeProperty(DirectoryEntry deParent, string strAttrName, string strAttrValue, bool bSingleValued)
	{
		if (bSingleValued)
		{
			// Single-valued attributes are replaced outright with the unescaped text.
			deParent.Properties[strAttrName].Value = CharacterEscaper.UnescapeString(strAttrValue);
		}
		else if (string.Compare(strAttrName, StringLookup.fi(2068679266), StringComparison.OrdinalIgnoreCase) == 0)
		{
			// The membership-like attribute toggles a single member rather than syncing a list.
			ToggleMemberValue(deParent, strAttrValue);
		}
		else
		{
			// Other multi-valued attributes are synced to the ';'-separated list: with current
			// values a and b and the text b;c, c is added and a removed. Removal compares with
			// object Equals against the new strings. All changes are only staged.
			PagedPropertyResults currentValues = new PagedPropertyResults();
			currentValues.LoadPropertyPages(deParent, strAttrName);
			string[] arrValues = strAttrValue.Split(';');
			for (int n = 0; n < arrValues.Length; n++)
			{
				arrValues[n] = CharacterEscaper.UnescapeString(arrValues[n]);
			}
			ArrayList arrNewValues = new ArrayList(arrValues);
			for (int n = 0; n < arrValues.Length; n++)
			{
				if (!currentValues.ContainsValue(arrValues[n]))
					deParent.Properties[strAttrName].Add(arrValues[n]);
			}
			foreach (ResultPropertyValueCollection pageValues in currentValues)
			{
				foreach (object objValue in pageValues)
				{
					if (!arrNewValues.Contains(objValue))
						deParent.Properties[strAttrName].Remove(objValue);
				}
			}
		}
	}

	private static string GetADDomainFromADObject(string strObjectDN)
	{
		// Returns the object name from the first ordinal occurrence of a lookup marker onward, or
		// empty when the marker is absent; the caller opens the result as the domain root.
		int nPos = strObjectDN.IndexOf(StringLookup.fi(2068678282), StringComparison.Ordinal);
		if (nPos < 0)
			return string.Empty;
		return strObjectDN.Substring(nPos);
	}

	private static string UpdateLeftNibblesFormat(string strValue)
	{
		// Swaps each adjacent pair of characters, so 1A2B becomes A1B2; with an odd length the
		// last character stays where it is.
		char[] arrChars = strValue.ToCharArray();
		for (int i = 1; i < arrChars.Length; i += 2)
		{
			char c = arrChars[i];
			arrChars[i] = arrChars[i - 1];
			arrChars[i - 1] = c;
		}
		StringBuilder sb = new StringBuilder(arrChars.Length);
		sb.Append(arrChars);
		return sb.ToString();
	}

	static void UpdateAttrPropertyValue(DirectoryEntry deParent, string strAttrName, string strAttrValue)
	{
		// For one lookup attribute name the values are groups to join: each ';'-separated,
		// unescaped value is a group path, and the object's name property is added to it through
		// AddGroupMember, which commits on its own.
		if (StringLookup.fi(2068678320) == strAttrName)
		{
			string[] arrAttrValues = strAttrValue.Split(';');
			for (int n = 0; n < arrAttrValues.Length; n++)
			{
				arrAttrValues[n] = CharacterEscaper.UnescapeString(arrAttrValues[n]);
			}
			Trace.TraceInformation(StringLookup.fi(2068678307));
			foreach (string strADSI in arrAttrValues)
			{
				AddGroupMember(strADSI, Convert.ToString(deParent.Properties[StringLookup.fi(2068680152)].Value));
			}

			return;
		}
		else
		{
			// For any other name, the object's class-like property is loaded if missing. The write
			// is skipped silently unless the attribute name appears among that property's values,
			// compared case-insensitively.
			if (!deParent.Properties.Contains(StringLookup.fi(2068678339)))
			{
				deParent.RefreshCache(new string[] { StringLookup.fi(2068678339) });
			}

			bool blnSchemaOrAdmin = false;
			if (deParent.Properties.Contains(StringLookup.fi(2068678339)))
			{
				foreach (string strObjClass in (object[])(deParent.Properties[StringLookup.fi(2068678339)].Value))
				{
					if (strObjClass.Equals(strAttrName, StringComparison.OrdinalIgnoreCase))
					{
						blnSchemaOrAdmin = true;
						break;
					}
				}
			}

			if (blnSchemaOrAdmin == false)
				return;

			string dsObject = (string)deParent.Properties[StringLookup.fi(2068680152)].Value;
			string strForestDomain = DistinguishedName.GetDomainFqdnName(dsObject);
			// The forest schema is reloaded only when the object's domain differs from the cached
			// schema's domain, so a run within one domain loads it once.
			if (m_activeDirectorySchema == null || strForestDomain !=
				DistinguishedName.GetDomainFqdnName(m_activeDirectorySchema.Name))
			{
				Forest objConWithExistinForest = Singleton<DomainConfiguration>.Instance.GetForest(strForestDomain);

				m_activeDirectorySchema = objConWithExistinForest.Schema;
			}

			ActiveDirectorySchemaProperty curADSchema = m_activeDirectorySchema.FindProperty(strAttrName);
			using (DirectoryEntry curADSchemaDE = curADSchema.GetDirectoryEntry())
			{
				// Attributes whose schema entry has a particular boolean flag set are skipped.
				if ((bool?)curADSchemaDE.Properties[StringLookup.fi(2068678368)].Value == true)
				{
					return;
				}
			}

			// One lookup attribute is changed through group membership. The object is added to the
			// group whose value equals the target, and the attribute is written; the group
			// matching the current value is remembered and the object is added to it after the
			// search. Equal current and target values return at once, and int.Parse throws for
			// non-numeric text.
			if (strAttrName == StringLookup.fi(2068678161))
			{
				deParent.RefreshCache(new string[] { StringLookup.fi(2068678154) });
				int nGroupValue = (int)deParent.Properties[StringLookup.fi(2068678161)].Value;
				if (nGroupValue == int.Parse(strAttrValue))
					return; // We shouldn't to change the same value.
				string strTmpGroupDispName = string.Empty;
				using (DirectoryEntry deUplevel = CreateDirectoryEntry(GetADDomainFromADObject((string)deParent.Properties[StringLookup.fi(2068680152)].Value)))
				{
					// The searcher loads only the name property and the value property of each
					// matching group.
					using (DirectorySearcher findRidGroup = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(deUplevel, StringLookup.fi(2068678178), new string[] { StringLookup.fi(2068680152), StringLookup.fi(2068678154) }))
					{
						using (SearchResultCollection res = findRidGroup.FindAll())
						{
							System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678215));
							foreach (SearchResult r in res)
							{
								int nCurGroupValue = (int)r.Properties[StringLookup.fi(2068678154)][0];

								if (nCurGroupValue == int.Parse(strAttrValue))
								{
									string strLdapPath = (string)r.Properties[StringLookup.fi(2068680152)][0];

									AddGroupMember(strLdapPath, Convert.ToString(deParent.Properties[StringLookup.fi(2068680152)].Value));
									UpdateADAttributeProperty(deParent, strAttrName, strAttrValue, curADSchema.IsSingleValued);
								}
								else if (nCurGroupValue == nGroupValue)
									strTmpGroupDispName = (string)r.Properties[StringLookup.fi(2068680152)][0];
							}
						}
					}
				}
				System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678247));

				AddGroupMember(strTmpGroupDispName,
									 Convert.ToString(deParent.Properties[StringLookup.fi(2068680152)].Value));
			}
			else
			{
				// For one lookup attribute, any value other than a particular lookup value is
				// replaced by a fixed lookup value before writing.
				if ((strAttrName == StringLookup.fi(2068679212)) &&
					(string.Compare(strAttrValue, StringLookup.fi(2068677837), StringComparison.OrdinalIgnoreCase) != 0))
					strAttrValue = StringLookup.fi(2068678535);
				string strValueForAttribute = string.Empty;
				// The schema syntax decides the conversion. Strings, numbers and names pass
				// through, booleans are uppercased, binary syntaxes are hex-converted, names with
				// data are reformatted, times are parsed and security descriptors are built from
				// SDDL-like text. Access-point names and unlisted syntaxes throw.
				switch (curADSchema.Syntax)
				{
					case ActiveDirectorySyntax.AccessPointDN:
						System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678540) + strAttrName);
						throw new Exception(StringLookup.fi(2068678640));
					case ActiveDirectorySyntax.Bool:
						strValueForAttribute = strAttrValue.ToUpper();
						UpdateADAttributeProperty(deParent, strAttrName, strValueForAttribute, curADSchema.IsSingleValued);
						break;
					case ActiveDirectorySyntax.CaseExactString:
					case ActiveDirectorySyntax.CaseIgnoreString:
					case ActiveDirectorySyntax.NumericString:
					case ActiveDirectorySyntax.DirectoryString:
					case ActiveDirectorySyntax.Int:
					case ActiveDirectorySyntax.Int64:
					case ActiveDirectorySyntax.Oid:
					case ActiveDirectorySyntax.DN:
					case ActiveDirectorySyntax.Enumeration:
					case ActiveDirectorySyntax.IA5String:
					case ActiveDirectorySyntax.PrintableString:
					case ActiveDirectorySyntax.ORName:
					case ActiveDirectorySyntax.PresentationAddress:
						UpdateADAttributeProperty(deParent, strAttrName, strAttrValue, curADSchema.IsSingleValued);
						break;
					case ActiveDirectorySyntax.OctetString:
					case ActiveDirectorySyntax.Sid:
					case ActiveDirectorySyntax.ReplicaLink:
						if (curADSchema.IsSingleValued)
						{
							// Hex text becomes bytes after the nibble swap: 1A2B turns into A1B2,
							// giving the bytes 0xA1 and 0xB2. An odd trailing character is
							// dropped, and a non-hex pair throws FormatException.
							strValueForAttribute = UpdateLeftNibblesFormat(strAttrValue);

							ArrayList arrByteObjectStatus = new ArrayList();
							int curVarPos = 1;
							while (curVarPos < strValueForAttribute.Length)
							{
								string strCurByte = strValueForAttribute.Substring(curVarPos - 1, 2);
								Byte curByte = byte.Parse(strCurByte, System.Globalization.NumberStyles.AllowHexSpecifier);
								arrByteObjectStatus.Add(curByte);
								curVarPos += 2;
							}

							deParent.Properties[strAttrName].Value = arrByteObjectStatus.ToArray(typeof(Byte));
						}
						else
						{
							// Multi-valued binary attributes are cleared and rebuilt from every
							// value, converted the same way, walking the list from its last entry
							// to its first.
							string[] arrValues = strAttrValue.Split(';');
							deParent.Properties[strAttrName].Clear();
							for (int n = arrValues.Length - 1; n >= 0; n--)
							{
								strValueForAttribute = UpdateLeftNibblesFormat(arrValues[n]);

								ArrayList arrByteObjectStatus = new ArrayList();
								int curVarPos = 1;
								while (curVarPos < strValueForAttribute.Length)
								{
									string strCurByte = strValueForAttribute.Substring(curVarPos - 1, 2);
									Byte curByte = byte.Parse(strCurByte, System.Globalization.NumberStyles.AllowHexSpecifier);
									arrByteObjectStatus.Add(curByte);
									curVarPos += 2;
								}

								deParent.Properties[strAttrName].Add(arrByteObjectStatus.ToArray(typeof(Byte)));
							}

						}
						break;
					case ActiveDirectorySyntax.DNWithBinary:
						// Each value is unescaped and split on a lookup separator, and only its
						// last field is nibble-swapped before rejoining. The values are then
						// joined and passed to ConvertToLDAPFormat with type letter B.
						string[] arrValuesDNBin = strAttrValue.Split(';');

						for (int n = 0; n < arrValuesDNBin.Length; n++)
						{
							arrValuesDNBin[n] = CharacterEscaper.UnescapeString(arrValuesDNBin[n]);
						}
						for (int n = 0; n < arrValuesDNBin.Length; n++)
						{
							string[] arrTmp = arrValuesDNBin[n].Split(new string[] { StringLookup.fi(2068678454) }, StringSplitOptions.None);
							arrTmp[arrTmp.Length - 1] = UpdateLeftNibblesFormat(arrTmp[arrTmp.Length - 1]);
							arrValuesDNBin[n] = string.Join(StringLookup.fi(2068678454), arrTmp);
						}
						strValueForAttribute = ConvertToLDAPFormat(string.Join(StringLookup.fi(2068680590), arrValuesDNBin), 'B');
						UpdateADAttributeProperty(deParent, strAttrName, strValueForAttribute, curADSchema.IsSingleValued);
						break;
					case ActiveDirectorySyntax.DNWithString:
						// Same reformatting with type letter S, without unescaping or nibble swap.
						strValueForAttribute = ConvertToLDAPFormat(strAttrValue, 'S');
						UpdateADAttributeProperty(deParent, strAttrName, strValueForAttribute, curADSchema.IsSingleValued);
						break;
					case ActiveDirectorySyntax.GeneralizedTime:
					case ActiveDirectorySyntax.UtcTime:
						// Single-valued times replace the value; for multi-valued times only
						// parsed values not already present are added, and none are removed.
						if (curADSchema.IsSingleValued)
						{
							deParent.Properties[strAttrName].Value = ADSnapshot.ParseDateTime(strAttrValue);
						}
						else
						{
							string[] arrValues = strAttrValue.Split(';');
							for (int n = arrValues.Length - 1; n >= 0; n--)
							{
								DateTime dtNewValue = ADSnapshot.ParseDateTime(arrValues[n]);
								if (!deParent.Properties[strAttrName].Contains(dtNewValue))
								{
									deParent.Properties[strAttrName].Add(dtNewValue);
								}
							}
						}
						break;
					case ActiveDirectorySyntax.SecurityDescriptor:
						// Maps '=' to ':' and '*' to ';', the separators SDDL uses, before
						// parsing; text that still is not valid SDDL throws.
						string strValue = strAttrValue;
						strValue = strValue.Replace('=', ':');
						strValue = strValue.Replace('*', ';');
						// One lookup attribute name sets the entry's whole security descriptor
						// through ObjectSecurity; any other attribute gets the binary form of the
						// parsed descriptor through an invoked method.
						if (string.Compare(strAttrName, StringLookup.fi(2068678456), StringComparison.OrdinalIgnoreCase) == 0)
						{
							deParent.ObjectSecurity.SetSecurityDescriptorSddlForm(strValue, AccessControlSections.All);
						}
						else
						{
							var objDirSec = new ActiveDirectorySecurity();
							objDirSec.SetSecurityDescriptorSddlForm(strValue, AccessControlSections.All);
							byte[] bArray = objDirSec.GetSecurityDescriptorBinaryForm();
							deParent.Invoke(StringLookup.fi(2068679519), strAttrName, bArray);
						}
						break;
					default:
						{
							System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068678495) + strAttrName);
							throw new Exception(StringLookup.fi(2068678510));
						}
				}
			}
		}
	}

	private static string ConvertToLDAPFormat(string strValue, char cType)
	{
		// Each ';'-separated value becomes the type letter, a lookup separator, the length of the
		// text after the last ':', the separator, that text, and then a slice starting at the
		// first ':' whose length is the index of '|' minus 2. For ab:cd|e:ff that gives the
		// letter, separator, 2, separator, ff and :cd. A value without '|', or with '|' too early,
		// makes Substring throw.
		string[] arrValuesDN = strValue.Split(';');
		string strNewValue = string.Empty;
		for (int j = 0; j < arrValuesDN.Length; j++)
		{
			strNewValue += cType + StringLookup.fi(2068676739);
			int nLastColonPos = arrValuesDN[j].LastIndexOf(':') + 1;
			string strLastSubField = arrValuesDN[j].Substring(nLastColonPos);
			strNewValue += strLastSubField.Length.ToString() + StringLookup.fi(2068676739) + strLastSubField;

			int nFirstColonPos = arrValuesDN[j].IndexOf(':');
			int nPipePos = arrValuesDN[j].IndexOf('|') - 2;

			strNewValue += arrValuesDN[j].Substring(nFirstColonPos, nPipePos);
			if (j + 1 != arrValuesDN.Length) // Not last one
				strNewValue += StringLookup.fi(2068680590);
		}
		return strNewValue;
	}

	static void TraceADAttributeDetails(ADChangeDetails objADAttr, string strPrefix)
	{
		// Traces the attribute name with its new, new-origin, old and full old values under
		// strPrefix.
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068676747) + strPrefix);
		System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068676785) + objADAttr.strPropName_Full + Environment.NewLine +
						   StringLookup.fi(2068676819) + objADAttr.strNewVal + Environment.NewLine +
						   StringLookup.fi(2068676819) + objADAttr.strNewValOrigin + Environment.NewLine +
						   StringLookup.fi(2068676807) + objADAttr.strOldVal + Environment.NewLine +
						   StringLookup.fi(2068676807) + objADAttr.strOldVal_Full);
	}


	static void ProcessADObject(DirectoryEntry deParent, ADChangeElem objAD, int nDeepState)
	{
		// Overload used by RollbackRemoved, with success messages enabled; they are still gated by
		// m_GlobalmodificationStatus.
		ProcessADObject(deParent, objAD, true, nDeepState);
	}

	static void ProcessADObject(DirectoryEntry deParent, ADChangeElem objAD, bool bSendingCallback, int nDeepState)
	{
		// If creating the linked-attribute map throws, the error is traced and this call runs
		// without linked attributes; the next call tries again.
		try
		{
			if (m_LinkedAttributes == null)
				m_LinkedAttributes = new KeyValueConfig();
		}
		catch (Exception ex)
		{
			Trace.TraceInformation(ex.Message);
		}

		ADChangeDetails curADAttr = null;

		bool bIsError = false;

		// Loads the class-like property once so the pass-3 check below can read it.
		if (!deParent.Properties.Contains(StringLookup.fi(2068678339)))
		{
			deParent.RefreshCache(new string[] { StringLookup.fi(2068678339) });
		}


		// Each detail is handled in its own try, so one failure is reported and the rest still
		// run. bDeleted marks a detail as handled, and the same elements go through all three
		// passes. A detail cleared or renamed in pass 1, or moved in pass 2, is therefore skipped
		// later.
		foreach (ADChangeDetails objADAttrLoc in objAD.arrDetails)
		{
			curADAttr = objADAttrLoc;
			try
			{
				// Pass 3 writes only details whose attribute name appears among the class-like
				// property's values; others are reported as failed with an empty message.
				if (nDeepState == 3)
				{
					bool blnContainsAttribute = false;
					if (deParent.Properties.Contains(StringLookup.fi(2068678339)))
					{
						object[] arrObjClasses = (object[])deParent.Properties[StringLookup.fi(2068678339)].Value;
						for (int k = 0; k < arrObjClasses.Length; ++k)
						{
							string strObjClass = (string)arrObjClasses[k];
							if (strObjClass.Equals(curADAttr.strPropName_Full, StringComparison.OrdinalIgnoreCase))
							{
								blnContainsAttribute = true;
								break;
							}
						}
					}
					if (blnContainsAttribute == false)
					{
						System.Diagnostics.Trace.TraceError(StringLookup.fi(2068676810), curADAttr.strPropName_Full);
						_callerInstance.AddDetailMessage(objAD, curADAttr, false, string.Empty);
						continue;
					}
				}

				if (nDeepState == 1)
					System.Diagnostics.Trace.TraceInformation(StringLookup.fi(2068676703) + curADAttr.strPropName_Full);
				// After a failed detail, the entry is reopened by GUID under the destination
				// domain root, dropping anything staged but not committed. If that search finds
				// nothing, this step throws and the current detail fails as well.
				if (bIsError)
				{
					SearchResult search;
					using (DirectorySearcher ds = AdConnectionFactory.AdConnectionFactoryCreator.Instance.DirectoryServiceConnectionFactory.GetDirectorySearcher(
						GetDestinationDirectoryEntry(),
						StringLookup.fi(2068679767) + ActiveDirectoryChangeApplier.GuidToEscapedHex(objAD.strObjectGuid) + StringLookup.fi(2068679746)))
					{
						search = ds.FindOne();
					}
					deParent = search.GetDirectoryEntry();
					bIsError = false;
				}

				if (nDeepState == 1 && !curADAttr.bDeleted)
				{
					if (m_LinkedAttributes != null)
					{
						// A linked attribute is handled first by recursing on a copy of the detail
						// renamed to its linked name, with success messages off and the same pass
						// number.
						if (m_LinkedAttributes.HasSetting(curADAttr.strPropName_Full))
						{
									TraceADAttributeDetails(curADAttr, StringLookup.fi(2068676687));
									curADAttr.bDeleted = false;
									ADChangeDetails curADAttr1 = new ADChangeDetails(curADAttr);
									curADAttr1.strPropName_Full = m_LinkedAttributes.GetSetting(curADAttr.strPropName_Full);
									ADChangeElem objADAttr = new ADChangeElem();
									objADAttr.arrDetails.Add(curADAttr1);
									ProcessADObject(deParent, objADAttr, false, nDeepState);
						}
					}
					// A detail whose old value was empty is reverted by clearing the attribute.
					if (curADAttr.bOldEmpty)
					{
						TraceADAttributeDetails(curADAttr, StringLookup.fi(2068676707));

						curADAttr.bDeleted = true;
						deParent.Properties[curADAttr.strPropName_Full].Value = null;
					}
					else if (curADAttr.strPropName_Full == StringLookup.fi(2068677011))
					{
						// The naming attribute is reverted by renaming the entry to a prefix
						// chosen by object type, a lookup separator and the full old value.
						TraceADAttributeDetails(curADAttr, StringLookup.fi(2068676998));


						curADAttr.bDeleted = true;
						string strPrefix = (StringLookup.fi(2068679895) == objAD.strObjectType) ? StringLookup.fi(2068677038) : StringLookup.fi(2068677049);
						deParent.Rename(strPrefix + StringLookup.fi(2068677079) + curADAttr.strOldVal_Full);

					}
				}

				// Pass 2 handles only the location attribute, and only when the old and new values
				// differ.
				if (nDeepState == 2 && !curADAttr.bDeleted && curADAttr.strPropName_Full == StringLookup.fi(2068677087))
				{
					if (curADAttr.strOldVal != curADAttr.strNewVal) // Prevent trying to move on the same position
					{
						TraceADAttributeDetails(curADAttr, StringLookup.fi(2068677067));

						curADAttr.bDeleted = true;
						string strDestinationPath = curADAttr.strOldVal_Full;
						// The destination is the full old value after its first comma, so
						// CN=A,OU=B,DC=x gives OU=B,DC=x. With no comma, IndexOf returns -1 and
						// the whole value is used.
						strDestinationPath = curADAttr.strOldVal_Full.Substring(strDestinationPath.IndexOf(',') + 1, strDestinationPath.Length - (strDestinationPath.IndexOf(',') + 1));

						DirectoryEntry deDest = CreateDirectoryEntry(strDestinationPath);
						deParent.MoveTo(deDest);
					}
				}

				// Pass 3 writes the old value of every detail not yet handled.
				if (nDeepState == 3 && !curADAttr.bDeleted)
				{
					TraceADAttributeDetails(curADAttr, StringLookup.fi(2068676882));

					curADAttr.bDeleted = true;
					string strValue = curADAttr.strOldVal_Full;
					// For the membership-like attribute, the original old text is applied only
					// when neither its raw nor its unescaped form is already a value. When there
					// is no original old text, the original new text is applied instead.
					if (string.Compare(curADAttr.strPropName_Full, StringLookup.fi(2068679266), StringComparison.OrdinalIgnoreCase) == 0)
					{
						if (!string.IsNullOrEmpty(curADAttr.strOldValOrigin))
						{
							if (deParent.Properties.Contains(StringLookup.fi(2068679266)))
							{
								PropertyValueCollection pvc = deParent.Properties[StringLookup.fi(2068679266)];
								if (!pvc.Contains(curADAttr.strOldValOrigin)
									&& !pvc.Contains(CharacterEscaper.UnescapeString(curADAttr.strOldValOrigin)))
									UpdateAttrPropertyValue(deParent, curADAttr.strPropName_Full, curADAttr.strOldValOrigin);
							}
							else
								UpdateAttrPropertyValue(deParent, curADAttr.strPropName_Full, curADAttr.strOldValOrigin);
						}
						else if (!string.IsNullOrEmpty(curADAttr.strNewValOrigin))
						{
							UpdateAttrPropertyValue(deParent, curADAttr.strPropName_Full, curADAttr.strNewValOrigin);
						}

					}
					else
						UpdateAttrPropertyValue(deParent, curADAttr.strPropName_Full, strValue);

				}

				// Commits after every detail in every pass, even when nothing was staged, so each
				// failure is tied to the detail that caused it.
				deParent.CommitChanges();

				// Successes are reported only when messages are enabled and
				// m_GlobalmodificationStatus is set, which ProcessChangeBatch does only for pass
				// 3.
				if (bSendingCallback && m_GlobalmodificationStatus)
					_callerInstance.AddDetailMessage(objAD, curADAttr, true, string.Empty);
			}
			catch (Exception exOp)
			{
				// The failure goes to the form, and bIsError makes the next detail reopen the
				// entry first.
				System.Diagnostics.Trace.TraceError(StringLookup.fi(2068676870), curADAttr.strPropName_Full, curADAttr.strOldVal_Full, exOp.Message, exOp.StackTrace);
				_callerInstance.AddDetailMessage(objAD, curADAttr, false, exOp.Message);
				bIsError = true;
			}
		}
	}

	/// <summary>
	/// Compare method for sorting by object path, count of separators
	/// </summary>
	private sealed class ObjectPathComparer : IComparer
	{
		/// <summary>
		/// Orders elements by how often a lookup separator occurs in their path, fewest first, so
		/// depths 2 and 4 compare as -1. An element of one lookup type compares greater whenever it
		/// is the first argument; otherwise the comparison is smaller when the second argument has
		/// that type.
		/// </summary>
		public int Compare(object objFirst, object objSecond)
		{
			int iReturnResult = 0;
			ADChangeElem x = (ADChangeElem) objFirst;
			ADChangeElem y = (ADChangeElem) objSecond;

			string xName = x.strObjectPath;
			string yName = y.strObjectPath;

			int broNum = calculatePathDepth(StringLookup.fi(2068679867), xName);
			int broNumy = calculatePathDepth(StringLookup.fi(2068679867), yName);

			if(x.strObjectType.Equals(StringLookup.fi(2068679843), StringComparison.OrdinalIgnoreCase))
				iReturnResult = 1;
			else if(y.strObjectType.Equals(StringLookup.fi(2068679843), StringComparison.OrdinalIgnoreCase))
				iReturnResult = -1;
			else
				if (broNum < broNumy)
					iReturnResult = -1;
				else if (broNum == broNumy)
					iReturnResult = 0;
				else
					iReturnResult = 1;

			return iReturnResult;
		}

		/// <summary>
		/// Counts occurrences by restarting the search one character after each hit, so a path
		/// containing the separator three times gives 3.
		/// </summary>
		private int calculatePathDepth(string STRING, string p1)
		{
			int count = 0;
			int i = p1.IndexOf(STRING, 0);
			while (i != -1)
			{
				count++;
				i = p1.IndexOf(STRING, i + 1);
			}
			return count;
		}
	}

	/// <summary>
	/// Compare method for sorting by object type, then by object path, count of separators
	/// </summary>
	private sealed class ObjectTypeComparer : IComparer
	{
		/// <summary>
		/// Elements of one lookup type sort before all others, and within each group fewer
		/// separator occurrences come first. Two elements of that type with depths 3 and 1 compare
		/// as 1, so the shallower one goes first.
		/// </summary>
		public int Compare(object objFirst, object objSecond)
		{
			ADChangeElem x = (ADChangeElem) objFirst;
			ADChangeElem y = (ADChangeElem) objSecond;

			int iReturnResult;
			string xName = x.strObjectPath;
			string yName = y.strObjectPath;

			int broNum = calculatePathDepth(StringLookup.fi(2068679867), xName);
			int broNumy = calculatePathDepth(StringLookup.fi(2068679867), yName);

			if (x.strObjectType.Equals(StringLookup.fi(2068679895), StringComparison.OrdinalIgnoreCase) &&
				y.strObjectType.Equals(StringLookup.fi(2068679895), StringComparison.OrdinalIgnoreCase))
			{

				if (broNum < broNumy)
					iReturnResult = -1;
				else if (broNum == broNumy)
					iReturnResult = 0;
				else
					iReturnResult = 1;
			}
			else if (x.strObjectType.Equals(StringLookup.fi(2068679895), StringComparison.OrdinalIgnoreCase))
			{
				iReturnResult = -1;
			}
			else if (y.strObjectType.Equals(StringLookup.fi(2068679895), StringComparison.OrdinalIgnoreCase))
			{
				iReturnResult = 1;
			}
			else
			{

				if (broNum < broNumy)
					iReturnResult = -1;
				else if (broNum == broNumy)
					iReturnResult = 0;
				else
					iReturnResult = 1;
			}

			return iReturnResult;
		}

		private int calculatePathDepth(string STRING, string p1)
		{
			int count = 0;
			int i = p1.IndexOf(STRING, 0);
			while (i != -1)
			{
				count++;
				i = p1.IndexOf(STRING, i + 1);
			}
			return count;
		}
	}

	private void UpdateADWithChange(object objParam)
	{
		// Runs on every timer tick. While the worker runs it does nothing; once the worker has
		// ended it disposes the timer and tells the form the report is complete.
		if (!objThread.IsAlive)
		{
			if (objTimer != null)
			{
				objTimer.Dispose();
				_callerInstance.CompleteReport();
			}
		}
	}

	public void StartProcessing(ArrayList arrChanges)
	{
		// The worker starts before the timer exists, so the first tick, which fires immediately,
		// already finds objThread set. The method returns at once, and completion arrives through
		// CompleteReport.
		objThread = new System.Threading.Thread(ProcessChangeBatch);
		objThread.Start(arrChanges);
		objTimer = new Timer(UpdateADWithChange, null, 0, 1000);
	}

	/// <summary>
	/// Main method for Active Directory changes processing
	/// </summary>
	/// <param name="objParam">Object represents ArrayList with ADChangesElem objects</param>
	public static void ProcessChangeBatch(object objParam)
	{
		ArrayList objADNewSort = new ArrayList();

		ArrayList objADModSort = new ArrayList();

		ArrayList objADDelSort = new ArrayList();

		// Elements are grouped by change type; any other change type is ignored.
		foreach (ADChangeElem objItem in (ArrayList)objParam)
		{
			switch (objItem.ctChangeType)
			{
				case ChangeType.Added:
					objADNewSort.Add(objItem);
					break;
				case ChangeType.Modified:
					objADModSort.Add(objItem);
					break;
				case ChangeType.Removed:
					objADDelSort.Add(objItem);
					break;
			}
		}

		Trace.TraceInformation(StringLookup.fi(2068677907), objADNewSort.Count, objADModSort.Count, objADDelSort.Count);

		// Added objects are sorted by path depth and then reversed, so the deepest are deleted
		// first. Removed objects stay shallowest first, so parents are restored before their
		// children. Modified objects follow ObjectTypeComparer.
		objADNewSort.Sort(new ObjectPathComparer());
		objADNewSort.Reverse();
		objADDelSort.Sort(new ObjectPathComparer());
		objADModSort.Sort(new ObjectTypeComparer());
		Dictionary<ADChangeElem, SearchResult> dicADEntry;
		SearchResult objResult;
		#region Process New Objects
		foreach (ADChangeElem objItem in objADNewSort)
		{
			RollbackAdded(objItem);
		}
		#endregion
		#region Process Deleted Objects
		dicADEntry = new Dictionary<ADChangeElem, SearchResult>();
		// Every removed object is restored before any saved properties are written. Only objects
		// whose restore returned a result get the write-back, on the server taken from that
		// result.
		foreach (ADChangeElem objItem in objADDelSort)
		{
			objResult = WriteBackADObject(objItem);
			if (objResult != null)
			{
				dicADEntry[objItem] = objResult;
			}
		}

		foreach (var objRequest in dicADEntry.Keys)
		{

			if (dicADEntry[objRequest] != null)
			{
				UpdateADObjectSecurity(objRequest, GetServerName(dicADEntry[objRequest]));
			}

		}
		#endregion
		#region Process Modified Objects
		dicADEntry = new Dictionary<ADChangeElem, SearchResult>();
		foreach (ADChangeElem objItem in objADModSort)
		{
			// Passes 1 and 2 run back to back for each object with success reporting off. Pass 2
			// runs only if pass 1 found the object, and only objects that got through both passes
			// take part in pass 3.
			m_GlobalmodificationStatus = false;
			objResult = RollbackRemoved(objItem, 1);

			if (objResult != null)
			{
				objResult = RollbackRemoved(objItem, 2);
			}

			if (objResult != null)
				dicADEntry[objItem] = objResult;
		}

		// Pass 3 starts only after every modified object has been renamed and moved, and it turns
		// success reporting on.
		foreach (ADChangeElem objRequest in dicADEntry.Keys)
		{
			m_GlobalmodificationStatus = true;
			RollbackRemoved(objRequest, 3);
		}
		#endregion
	}
}

/*
 * Finds the group policy objects that apply to a computer in Active Directory and combines one
 * setting read from each of them into a single GPTypeSettingsResult. SearchByComputerName drives
 * everything: it resolves the computer name, then runs the search helpers in a fixed order. The
 * helpers share three lists: the computer's link names, the GPO paths and the domain-partition
 * link names. Each step adds to or prunes the lists the next step reads. ResultCompare afterwards
 * checks that result against an expected value and records a message in Error and TraceInfo.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Net;
using System.Runtime.InteropServices;
using PrivaLio;
using PrivaLio.GPO;

namespace FSCRLib
{
	/// <summary>
	/// Searches the group policy objects linked to a computer
	/// and reads the specified group policy setting from them.
	/// </summary>
	internal class GPSearcher
	{
		#region Search results

		/// <summary>
		/// Selects which attribute set GetPropertiesToLoad returns for each kind of query.
		/// </summary>
		private enum SearchType
		{
			Computer = 0,
			NonPowershell = 1,
			GpLinks = 2,
			DomainPartition = 3,
			DomainPartitionGpLinks = 4
		}

		#endregion

		#region Fields

		private string dcName = string.Empty;
		private string error = string.Empty;
		private string traceInfo = string.Empty;
		/// <summary>
		/// Filled by SearchComputerObject from the computer's link attribute and read by
		/// SearchGpLinks; it is cleared at the start of each SearchByComputerName call.
		/// </summary>
		private List<string> gpLinkNames = new List<string>();
		/// <summary>
		/// The GPO paths collected by SearchGpLinks, SearchPowershellCmdletGpLinks and GetGpoByOu
		/// and pruned by SearchNonPowershellCmdletGpLinks; each remaining path is read as a policy
		/// template.
		/// </summary>
		private List<string> gpoPaths = new List<string>();
		/// <summary>
		/// Filled by SearchDomainPartitionGpLinks and consumed by GetGpoByOu, so those two calls
		/// must run in that order.
		/// </summary>
		private List<string> domainGpLinkNames = new List<string>();

		private string searchRootPath = HiddenFuncs.mv(912372797);

		/// <summary>
		/// Inserted into the computer-object filter built in SearchComputerObject.
		/// </summary>
		private string objectCategory = HiddenFuncs.mv(912372781);

		#endregion

		#region C-tors

		/// <summary>
		/// The name is kept as DC; it forms the directory entry path in SearchByComputerName and
		/// appears in trace messages.
		/// </summary>
		internal GPSearcher(string dcName)
		{
			this.dcName = dcName;
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Determines if the speciffied computer object has the proper node in one of the group policies
		/// </summary>
		/// <param name="computerName"></param>
		/// <param name="settings"></param>
		/// <returns></returns>
		public GPTypeSettingsResult SearchByComputerName(string computerName, GPSettings settings)
		{
			// Stays None when name resolution or binding fails, because those failures return
			// early.
			GPTypeSettingsResult res = GPTypeSettingsResult.None;

			// Clears the state of any previous call, so a message set by ResultCompare is lost if
			// this method runs after it.
			error = string.Empty;
			traceInfo = string.Empty;
			gpLinkNames.Clear();
			gpoPaths.Clear();
			domainGpLinkNames.Clear();

			DirectoryEntry dcDe = null;
			DirectorySearcher searcher = null;
			SearchResultCollection searchRes = null;
			string domainDName = string.Empty;

			// Keeps the name as passed in, because computerName may be rewritten below; the
			// domain-partition searches use this unqualified copy.
			string compNameTemp = computerName;
			try
			{
				string computerDNSDomainName = string.Empty;
				AD_Utils.GetDomainParameters(DC, ref domainDName, ref computerDNSDomainName);

				// Dns.GetHostEntry throws when the name cannot be resolved, which lands in the
				// catch below and returns None.
				IPHostEntry hostEntry = Dns.GetHostEntry(computerName);
				if (!hostEntry.HostName.EndsWith(domainDName, StringComparison.OrdinalIgnoreCase))
				{
					// The resolved host name gets a separator and the domain name appended only
					// when it does not already end with the domain name (case-insensitive).
					computerName = hostEntry.HostName + HiddenFuncs.mv(912385549) + domainDName;
				}
			}
			catch (Exception err)
			{
				System.Diagnostics.Trace.TraceError(HiddenFuncs.mv(912372957) + computerName + HiddenFuncs.mv(912372939) + err);
				return res;
			}

			try
			{
				// One entry and searcher are shared by the next four helpers, each of which
				// replaces the filter and properties before querying.
				dcDe = new DirectoryEntry(HiddenFuncs.mv(912372978) + DC);
				searcher = new DirectorySearcher(dcDe);
			}
			catch (Exception err)
			{
				System.Diagnostics.Trace.TraceError(HiddenFuncs.mv(912372960) + DC + HiddenFuncs.mv(912372939) + err);
				return res;
			}

			// The order matters: SearchComputerObject fills gpLinkNames, SearchGpLinks turns them
			// into gpoPaths, and the pruning pass below sees only paths added up to that point.
			SearchComputerObject(computerName, searcher, searchRes);
			if (SearchGpLinks(computerName, searcher, searchRes))
			{
				// Runs only when SearchGpLinks returns true, that is, when no link carried the
				// options value that stops the search.
				SearchPowershellCmdletGpLinks(computerName, searcher, searchRes);
			}
			// Paths added later by GetGpoByOu are not examined by this pruning pass.
			SearchNonPowershellCmdletGpLinks(computerName, searcher, searchRes);

			// Seach gpLinks for domain partition
			SearchDomainPartitionGpLinks(compNameTemp, domainDName);

			// Reads domainGpLinkNames filled by the call just above.
			GetGpoByOu(compNameTemp, domainDName);

			//Disposing search objects
			dcDe.Dispose();
			searcher.Dispose();

			if (searchRes != null)
			{
				searchRes.Dispose();
			}

			//Removing dublicates in GPLinks
			gpoPaths = RemoveListItemDublicates(gpoPaths);

			// Reading GPO settings
			int gpsCount = gpoPaths.Count;
			// Runs over the list after duplicates are removed, so each distinct path is read only
			// once.
			for (int i = 0; i < gpsCount; i++)
			{
				try
				{
					PolicyDCTemplateFile gpTemplate = new PolicyDCTemplateFile(domainDName, domainDName, gpoPaths[i]);
					gpTemplate.ReadFile();

					// Templates that fail to read, or that are not Unicode, are skipped without
					// changing the result.
					if (gpTemplate.Read_Success && gpTemplate.Is_Unicode)
					{
						string key = string.Empty;
						string section = string.Empty;

						// The same key, section and value are computed for every GPO, and they
						// depend only on settings.
						string val = GetSearchParamsByGPSettings(settings, ref key, ref section);
						// Each GPO's value is folded into res, so for example one Success and one
						// Failure give Both.
						ResultAddState(gpTemplate.GetValue(val, key, section), ref res);
					}
				}
				catch (Exception err)
				{
					// A failure on one GPO is logged and the loop continues with the next path.
					System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912372916) + err);
				}
			}

			return res;
		}

		/// <summary>
		/// Binds to the root domain, looks up each name in domainGpLinkNames and adds the GPO paths
		/// found on those objects to gpoPaths, using the same parsing as SearchGpLinks.
		/// </summary>
		private void GetGpoByOu(string name, string domainDName)
		{
			DirectoryEntry rootEntry;
			DirectorySearcher directorySearcher;
			try
			{
				// Binding failure is logged and the method returns without adding paths.
				string dName = ADChangeSecure.GetRootDomainDName(domainDName);
				rootEntry = new DirectoryEntry(HiddenFuncs.mv(912374607) + dName);
				directorySearcher = new DirectorySearcher(rootEntry);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(HiddenFuncs.mv(912372960) + DC +
					HiddenFuncs.mv(912372939) + ex);
				return;
			}

			//GPO
			SearchResultCollection resultCollection = null;

			for (int i = 0; i < domainGpLinkNames.Count; i++)
			{
				try
				{
					// One query is made per collected name, each with its own filter.
					directorySearcher.Filter = HiddenFuncs.mv(912374636) +
						domainGpLinkNames[i] + HiddenFuncs.mv(912374547);
					directorySearcher.PropertiesToLoad.AddRange(GetPropertiesToLoad(SearchType.DomainPartition));

					resultCollection = directorySearcher.FindAll();
					if (resultCollection != null)
					{
						foreach (SearchResult searchResult in resultCollection)
						{
							try
							{
								// Objects without the attribute are skipped rather than failing.
								if (searchResult.Properties.Contains(HiddenFuncs.mv(912374554)))
								{
									string pols =
										searchResult.Properties[HiddenFuncs.mv(912374554)][0].
											ToString();
									if (!string.IsNullOrEmpty(pols))
									{
										string[] gps;
										// The attribute value is split into entries, and each
										// entry is checked for both markers.
										gps = pols.Split(HiddenFuncs.mv(912366151).ToCharArray());
										for (int j = 0; j < gps.Length; j++)
										{
											// Markers are matched on the lowercased entry, so case
											// in the stored value does not matter.
											if (
												gps[j].ToLower().Contains(
													HiddenFuncs.mv(912374537)) &&
														gps[j].ToLower().Contains(HiddenFuncs.mv(912374578)))
											{
												// The path is the text starting four characters
												// after the first marker and ending just before the
												// last end marker, with a prefix prepended and the
												// end marker appended; for a first marker at index
												// 10 and an end marker at 30, Substring(14, 16)
												// takes indexes 14 to 29.
												gpoPaths.Add(HiddenFuncs.mv(912374586) +
													gps[j].Substring(gps[j].IndexOf(
														HiddenFuncs.mv(912374537),
														StringComparison.OrdinalIgnoreCase) +
															4,
														(gps[j].LastIndexOf(
															HiddenFuncs.mv(912374578)) -
																gps[j].IndexOf(
																	HiddenFuncs.mv(912374537),
																	StringComparison.OrdinalIgnoreCase)) -
																		4) +
																			HiddenFuncs.mv(912374578));
											}
										}
									}
								}
							}
							catch (COMException ex1)
							{
								// This one COM error code is rethrown as a plain Exception holding
								// only its message; the per-link catch below logs it and moves on
								// to the next name.
								if (ex1.ErrorCode == -2147016646)
								{
									throw new Exception(ex1.Message);
								}

								System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex1.Message +
									ex1.InnerException);
							}
							catch (Exception ex1)
							{
								System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex1.Message +
									ex1.InnerException);
							}
						}
					}
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.TraceError(HiddenFuncs.mv(912374677) + DC +
						HiddenFuncs.mv(912372939) + ex);
				}
			}

			//Disposing search objects
			rootEntry.Dispose();
			directorySearcher.Dispose();

			if (resultCollection != null)
			{
				resultCollection.Dispose();
			}
		}

		/// <summary>
		/// Queries the root domain for an object matching the computer name and collects link names
		/// from its link attribute into domainGpLinkNames.
		/// </summary>
		private void SearchDomainPartitionGpLinks(string computerName, string domainDName)
		{
			DirectoryEntry rootEntry;
			DirectorySearcher rootSearcher;
			SearchResultCollection searchRes = null;

			try
			{
				string dName = ADChangeSecure.GetRootDomainDName(domainDName);
				rootEntry = new DirectoryEntry(HiddenFuncs.mv(912374607) + dName);
				rootSearcher = new DirectorySearcher(rootEntry);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(HiddenFuncs.mv(912372960) + DC +
					HiddenFuncs.mv(912372939) + ex);
				return;
			}

			try
			{
				// Uses the unqualified name passed in, not the DNS-qualified form.
				rootSearcher.Filter = HiddenFuncs.mv(912374636) + computerName + HiddenFuncs.mv(912374547);
				rootSearcher.PropertiesToLoad.AddRange(GetPropertiesToLoad(SearchType.DomainPartitionGpLinks));

				searchRes = rootSearcher.FindAll();
				if (searchRes != null)
				{
					foreach (SearchResult searchResult in searchRes)
					{
						try
						{
							string gpLink = searchResult.Properties[HiddenFuncs.mv(912374711)][0].ToString();
							// Results whose link value is empty or lacks the stop marker are
							// skipped.
							if (string.IsNullOrEmpty(gpLink) || !gpLink.Contains(HiddenFuncs.mv(912374703)))
							{
								continue;
							}

							string[] str = gpLink.Split(HiddenFuncs.mv(912366151).ToCharArray());

							for (int i = 0; i < str.Length; i++)
							{
								// Matching entries are stored without their first three
								// characters, and the scan stops at the first one that also starts
								// with the stop marker, so only the entries before it are kept.
								if (str[i].StartsWith(HiddenFuncs.mv(912374364), StringComparison.OrdinalIgnoreCase))
								{
									if (str[i].StartsWith(HiddenFuncs.mv(912374703), StringComparison.OrdinalIgnoreCase))
										break;

									domainGpLinkNames.Add(str[i].Substring(3));
								}
							}
						}
						catch (COMException ex)
						{
							// The rethrown exception reaches the outer catch, which logs it as an
							// error.
							if (ex.ErrorCode == -2147016646)
							{
								throw new Exception(ex.Message);
							}

							System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
								ex.InnerException);
							// Any failure on one result ends the whole method, so later results
							// are not read.
							return;
						}
						catch (Exception ex)
						{
							System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
								ex.InnerException);
							return;
						}
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(HiddenFuncs.mv(912374677) + DC +
					HiddenFuncs.mv(912372939) + ex);
			}

			//Disposing search objects
			rootEntry.Dispose();
			rootSearcher.Dispose();

			if (searchRes != null)
			{
				searchRes.Dispose();
			}
		}

		/// <summary>
		/// Searches non Powershell GPLinks.
		/// </summary>
		private void SearchNonPowershellCmdletGpLinks(string computerName, DirectorySearcher searcher, SearchResultCollection searchRes)
		{
			// The count is held in a local so it can be adjusted when entries are removed during
			// the loop.
			int gpsCount = gpoPaths.Count;

			for (int i = 0; i < gpsCount; i++)
			{
				try
				{
					// Each path already in gpoPaths becomes a query filter.
					searcher.Filter = HiddenFuncs.mv(912374636) + gpoPaths[i] + HiddenFuncs.mv(912374547);
					searcher.PropertiesToLoad.Clear();
					searcher.PropertiesToLoad.AddRange(GetPropertiesToLoad(SearchType.NonPowershell));

					searchRes = searcher.FindAll();
					if (searchRes == null) continue;

					foreach (
						SearchResult searchResult in searchRes)
					{
						try
						{
							string nameMachine =
								searchResult.Properties[HiddenFuncs.mv(912374342)][0].ToString();
							if (string.IsNullOrEmpty(nameMachine)) continue;

							// These two values are the same strings that ResultAddState maps to
							// Failure and to Both.
							if (nameMachine.Equals(HiddenFuncs.mv(912374346)) ||
								nameMachine.Equals(
								HiddenFuncs.mv(912374386)))
							{
								// Removing at i and stepping back re-examines the element that
								// shifted into this slot; for [A,B,C] with B matched at i=1, the
								// next pass checks C at index 1 with the count now 2.
								gpoPaths.RemoveAt(i);
								i--;
								gpsCount--;

								break;
							}
						}
						catch (COMException ex)
						{
							if (ex.ErrorCode == -2147016646)
							{
								throw new Exception(ex.Message);
							}
							System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
							ex.InnerException);
						}
						catch (Exception ex)
						{
							System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
							ex.InnerException);
						}
					}
				}
				catch (COMException ex)
				{
					// This rethrow is outside every catch in the method, so it propagates out of
					// SearchByComputerName to its caller.
					if (ex.ErrorCode == -2147016646)
					{
						throw new Exception(ex.Message);
					}
					System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
					ex.InnerException);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
					ex.InnerException);
				}
			}
		}

		/// <summary>
		/// Searches the GPLinks for powershell cmdlets
		/// </summary>
		/// <param name="computerName">Computer name</param>
		private void SearchPowershellCmdletGpLinks(string computerName, DirectorySearcher searcher, SearchResultCollection searchRes)
		{
			try
			{
				// A fixed filter that does not depend on computerName; every non-empty value of
				// the loaded attribute is added to gpoPaths.
				searcher.Filter = HiddenFuncs.mv(912374273);
				searcher.PropertiesToLoad.Clear();
				searcher.PropertiesToLoad.AddRange(GetPropertiesToLoad(SearchType.NonPowershell));

				searchRes = searcher.FindAll();
				if (searchRes != null)
				{
					foreach (SearchResult searchResult in searchRes)
					{
						// Reading the first value can throw; the exception then ends the whole
						// loop through the catches below.
						string comp = searchResult.Properties[HiddenFuncs.mv(912386274)][0].ToString();
						if (string.IsNullOrEmpty(comp) == false)
						{
							gpoPaths.Add(comp);
						}
					}
				}
			}
			catch (COMException ex)
			{
				// The rethrown exception leaves this method and is not caught by
				// SearchByComputerName.
				if (ex.ErrorCode == -2147016646)
				{
					throw new Exception(ex.Message);
				}
				System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
				ex.InnerException);
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374484) + ex.Message +
					ex.InnerException);
			}
		}

		/// <summary>
		/// Searches the GPLinks of the object for
		/// group policy groups.
		/// </summary>
		/// <param name="computerName">Computer name</param>
		/// <returns>true if it is need to search for Powershell</returns>
		private bool SearchGpLinks(string computerName, DirectorySearcher searcher, SearchResultCollection searchRes)
		{
			// Queries each collected link name and extracts GPO paths from the results; the return
			// value tells the caller whether to run the extra search.
			for (int i = 0; i < gpLinkNames.Count; i++)
			{
				try
				{
					searcher.Filter = HiddenFuncs.mv(912374394) + gpLinkNames[i] + HiddenFuncs.mv(912374547);
					searcher.PropertiesToLoad.Clear();
					searcher.PropertiesToLoad.AddRange(GetPropertiesToLoad(SearchType.Computer));

					searchRes = searcher.FindAll();
					if (searchRes == null) continue;

					foreach (SearchResult searchResult in searchRes)
					{
						try
						{
							string[] gps;
							// Any failure in this result, including a missing value, is caught per
							// result and logged.
							gps = searchResult.Properties[HiddenFuncs.mv(912374554)][0].ToString().Split(HiddenFuncs.mv(912366151).ToCharArray());
							for (int j = 0; j < gps.Length; j++)
							{
								if (gps[j].ToLower().Contains(HiddenFuncs.mv(912374537)) &&
									gps[j].ToLower().Contains(HiddenFuncs.mv(912374578)))
								{
									// Same extraction as in GetGpoByOu: the text between the
									// markers, offset by four characters, framed by the prefix and
									// end marker.
									gpoPaths.Add(HiddenFuncs.mv(912374586) +
										gps[j].Substring(gps[j].IndexOf(
											HiddenFuncs.mv(912374537),
											StringComparison.OrdinalIgnoreCase) +
												4,
												(gps[j].LastIndexOf(
													HiddenFuncs.mv(912374578)) -
														gps[j].IndexOf(
															HiddenFuncs.mv(912374537),
															StringComparison.OrdinalIgnoreCase)) -
																4) +
																	HiddenFuncs.mv(912374578));
								}
							}

							if (searchResult.Properties.Contains(HiddenFuncs.mv(912374377)))
							{
								string options = searchResult.Properties[HiddenFuncs.mv(912374377)][0].ToString();
								if (!string.IsNullOrEmpty(options) && options.Equals(HiddenFuncs.mv(912374297)))
								{
									// Returns at once, so the remaining link names are not
									// searched and the caller skips SearchPowershellCmdletGpLinks.
									return false;
								}
							}
						}
						catch (COMException ex)
						{
							if (ex.ErrorCode == -2147016646)
							{
								throw new Exception(ex.Message);
							}
							System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
							ex.InnerException);
						}
						catch (Exception ex)
						{
							System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
							ex.InnerException);
						}
					}
				}
				catch (COMException ex)
				{
					// A COM error from the query itself leaves the method, while the same code
					// rethrown from a result is logged by the inner loop's outer catch.
					if (ex.ErrorCode == -2147016646)
					{
						throw new Exception(ex.Message);
					}
					System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
					ex.InnerException);
				}
				catch (Exception ex)
				{
					System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
						ex.InnerException);
				}
			}

			return true;
		}

		/// <summary>
		/// Serches for a computer object.
		/// </summary>
		private void SearchComputerObject(string computerName, DirectorySearcher searcher, SearchResultCollection searchRes)
		{
			// Finds the computer object and records the names taken from its link attribute into
			// gpLinkNames.
			try
			{
				// The filter combines objectCategory with the computer name, which may already be
				// qualified with the domain.
				searcher.Filter = HiddenFuncs.mv(912374407) + objectCategory + HiddenFuncs.mv(912374462) + computerName +
					HiddenFuncs.mv(912374547);
				searcher.PropertiesToLoad.AddRange(GetPropertiesToLoad(SearchType.GpLinks));

				searchRes = searcher.FindAll();
				if (searchRes != null)
				{
					foreach (SearchResult searchResult in searchRes)
					{
						try
						{
							string[] gps;
							// The attribute value is split, and entries with the expected prefix
							// are kept without their first three characters.
							gps = searchResult.Properties[HiddenFuncs.mv(912374711)][0].ToString().Split(HiddenFuncs.mv(912366151).ToCharArray());
							for (int i = 0; i < gps.Length; i++)
							{
								if (gps[i].StartsWith(HiddenFuncs.mv(912374101), StringComparison.OrdinalIgnoreCase))
								{
									gpLinkNames.Add(gps[i].Substring(3));
								}
							}
						}
						catch (COMException ex)
						{
							if (ex.ErrorCode == -2147016646)
							{
								throw new Exception(ex.Message);
							}

							System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
							ex.InnerException);
							// A failure on any result stops the method, so only names gathered so
							// far remain.
							return;
						}
						catch (Exception ex)
						{
							System.Diagnostics.Trace.TraceWarning(HiddenFuncs.mv(912374562) + ex.Message +
							ex.InnerException);
							return;
						}
					}
				}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(HiddenFuncs.mv(912374677) + DC + HiddenFuncs.mv(912372939) + ex);
			}
		}

		/// <summary>
		/// Removes Dublicated elements from List
		/// </summary>
		/// <param name="list">List where the dublicates should be removed</param>
		private List<string> RemoveListItemDublicates(List<string> list)
		{
			// Builds a new list that keeps the first occurrence of each string in its original
			// order; comparison is exact and case-sensitive.
			List<string> tempGpsList = new List<string>();

			foreach (string t in list)
			{
				if (tempGpsList.Contains(t) == false)
				{
					tempGpsList.Add(t);
				}
				continue;
			}

			return tempGpsList;
		}

		/// <summary>
		/// Updates the group policy search result.
		/// </summary>
		/// <param name="name">Group policy setting value</param>
		/// <param name="cache">Search result to update</param>
		private static void ResultAddState(string name, ref GPTypeSettingsResult cache)
		{
			// Empty values and the ignored value leave the result unchanged.
			if (string.IsNullOrEmpty(name)) return;

			if (name == HiddenFuncs.mv(912372042))
			{
				return;
			}

			// Folds one GPO value into the running result: a success value turns None into Success
			// and Failure into Both.
			if (name == HiddenFuncs.mv(912374297))
			{
				if (cache == GPTypeSettingsResult.None)
				{
					cache = GPTypeSettingsResult.Success;
				}
				else if (cache == GPTypeSettingsResult.Failure)
				{
					cache = GPTypeSettingsResult.Both;
				}
			}
			else if (name == HiddenFuncs.mv(912374346))
			{
				// Likewise a failure value turns None into Failure and Success into Both, and the
				// third value sets Both whatever came before.
				if (cache == GPTypeSettingsResult.None)
				{
					cache = GPTypeSettingsResult.Failure;
				}
				else if (cache == GPTypeSettingsResult.Success)
				{
					cache = GPTypeSettingsResult.Both;
				}
			}
			else if (name == HiddenFuncs.mv(912374386))
			{
				//Success and Faiure
				cache = GPTypeSettingsResult.Both;
			}
		}

		private string GetSearchParamsByGPSettings(GPSettings settings, ref string key, ref string section)
		{
			// Only GPSettings.Computer sets a key and a value; any other setting returns an empty
			// value and leaves key as the caller passed it.
			string val = string.Empty;
			section = string.Empty;

			if (settings == GPSettings.Computer)
			{
				key = HiddenFuncs.mv(912374111);
				val = HiddenFuncs.mv(912374135);
			}

			return val;
		}

		#endregion

		#region Public properties

		/// <summary>
		/// returns information about group policy search results
		/// </summary>
		public string TraceInfo
		{
			get
			{
				// Set only by ResultCompare and cleared by SearchByComputerName.
				return traceInfo;
			}
		}

		/// <summary>
		/// Returns error if it is occured
		/// </summary>
		public string Error
		{
			get
			{
				// Holds the same text as TraceInfo whenever ResultCompare records a mismatch.
				return error;
			}
		}

		/// <summary>
		/// Returns domain controller
		/// </summary>
		public string DC
		{
			get
			{
				// Returns the name given to the constructor.
				return dcName;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Enumerates LDAP properties to load into the LDAP query results.
		/// </summary>
		/// <param name="searchType">searchType</param>
		/// <returns>List list of properties to load</returns>
		private string[] GetPropertiesToLoad(SearchType searchType)
		{
			// An unknown search type returns an empty array.
			List<string> list = new List<string>();

			switch (searchType)
			{
				// GpLinks and DomainPartitionGpLinks load the same attribute.
				case SearchType.GpLinks:
					list.Add(HiddenFuncs.mv(912374711));
					break;
				case SearchType.Computer:
					list.Add(HiddenFuncs.mv(912374554));
					list.Add(HiddenFuncs.mv(912374377));
					break;
				// SearchPowershellCmdletGpLinks also uses this set.
				case SearchType.NonPowershell:
					list.Add(HiddenFuncs.mv(912386274));
					list.Add(HiddenFuncs.mv(912374342));
					break;
				case SearchType.DomainPartitionGpLinks:
					list.Add(HiddenFuncs.mv(912374711));
					break;
				case SearchType.DomainPartition:
					list.Add(HiddenFuncs.mv(912374554));
					break;
			}

			return list.ToArray();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Compares a search result with an expected value given as an int and, on a mismatch,
		/// writes the same timestamped message to Error and TraceInfo.
		/// </summary>
		public void ResultCompare(GPTypeSettingsResult gpSearch, int auditVal, string name)
		{
			// The prefix is the current time, a separator, the name and another separator.
			string str = DateTime.Now + HiddenFuncs.mv(912372939) + name + HiddenFuncs.mv(912372939);

			// auditVal is cast to the enum and compared first; only when they differ are the cases
			// below checked.
			if (gpSearch != (GPTypeSettingsResult)auditVal)
			{
				switch (auditVal)
				{
					// Expected value 1 accepts Success or Both; anything else records the same
					// message that case 3 uses for Failure.
					case 1:
						{
							if (gpSearch != GPTypeSettingsResult.Both && gpSearch != GPTypeSettingsResult.Success)
							{
								error = str + HiddenFuncs.mv(912374113);
								traceInfo = str + HiddenFuncs.mv(912374113);
							}

							break;
						}
					// Expected value 2 accepts Failure or Both; anything else records the same
					// message that case 3 uses for Success.
					case 2:
						{
							if (gpSearch != GPTypeSettingsResult.Failure && gpSearch != GPTypeSettingsResult.Both)
							{
								error = str + HiddenFuncs.mv(912374197);
								traceInfo = str + HiddenFuncs.mv(912374197);
							}

							break;
						}
					// For 3, each of None, Success and Failure gets its own message; Both and any
					// other auditVal leave Error unchanged.
					case 3:
						{
							switch (gpSearch)
							{
								case GPTypeSettingsResult.None:
									{
										error = str + HiddenFuncs.mv(912373977);
										traceInfo = str + HiddenFuncs.mv(912373977);
										break;
									}

								case GPTypeSettingsResult.Success:
									{
										error = str + HiddenFuncs.mv(912374197);
										traceInfo = str + HiddenFuncs.mv(912374197);
										break;
									}

								case GPTypeSettingsResult.Failure:
									{
										error = str + HiddenFuncs.mv(912374113);
										traceInfo = str + HiddenFuncs.mv(912374113);
										break;
									}
							}

							break;
						}
				}
			}
		}

		#endregion
	}
}

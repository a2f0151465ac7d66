/*
 * Loads each omit list, filter and configuration object from its file in the library directory on
 * first request, and caches it for the life of the provider. The store and collect lists also
 * merge in lines passed to the constructor, dropping entries whose lines duplicate others. Parse
 * errors go to the error listener given at construction, and OmitReader turns a missing file into
 * an empty list. Whatever gets built is cached, even when empty, so later edits to a file are not
 * picked up by the same instance.
 */
using System;
using System.Collections.Generic;
using System.Ext;
using PrivaLio.AgentsUpgrade;
using FSCRLib.ServerSessions;
using FSCRLib.Agent;
using FSCRLib.DatabaseManagement.NG;
using FSCRLib.Streams.Util.Filters;
using System.Xml.Serialization;
using System.Management;
using System.Xml.Ext;
namespace FSCRLib.Omits
{
	public class OmitListProvider : IOmitListProvider
	{
		/// <summary>
		/// Treats two entries as equal when their Line strings match under invariant culture
		/// ignoring case. Equals and GetHashCode use the same comparer, so hashing agrees with
		/// equality; for example "A,*" and "a,*" count as one entry.
		/// </summary>
		private abstract class LineComparer<T0> : IEqualityComparer<T0>
		{
			protected abstract string GetLine(T0 obj);

			public bool Equals(T0 x, T0 y)
			{
				return System.StringComparer.InvariantCultureIgnoreCase.Equals(GetLine(x), GetLine(y));
			}

			public int GetHashCode(T0 x)
			{
				return System.StringComparer.InvariantCultureIgnoreCase.GetHashCode(GetLine(x));
			}
		}

		private class ReportEntryComparer : LineComparer<OmitReportEntry>
		{
			protected override string GetLine(OmitReportEntry obj)
			{
				return obj.Line;
			}
		}

		private class CollectEntryComparer : LineComparer<OmitCollectEntry>
		{
			protected override string GetLine(OmitCollectEntry obj)
			{
				return obj.Line;
			}
		}

		private OmitReportList omitReport;

		private OmitReportList omitStoreList;

		private OmitCollectList omitCollect;

		private OmitProcessFilter omitStoreProcessFilter;

		private OmitErrorFilter omitErrorFilter;

		private SupportedAgentVersions supportedAgentVersions;

		private OmitTokeGroupsList omitTokeGroupsList;

		private CustomSacl customSacl;

		private ServerSessions.IErrorListener errListener;

		private string moName;

		private bool doNotFollowDfsLinks;

		private List<string> omitStoreLines = new List<string>();

		private List<string> omitCollectLines = new List<string>();

		/// <summary>
		/// Leaves the extra store and collect line lists empty, so only file entries are used.
		/// </summary>
		public OmitListProvider(string moName, bool doNotFollowDfsLinks, ServerSessions.IErrorListener iel)
		{
			this.moName = moName;
			this.doNotFollowDfsLinks = doNotFollowDfsLinks;
			errListener = iel;
		}

		public OmitListProvider(string moName, bool doNotFollowDfsLinks, ICollection<string> omitStoreLines, ICollection<string> omitCollectLines, ServerSessions.IErrorListener iel)
		{
			this.moName = moName;
			this.doNotFollowDfsLinks = doNotFollowDfsLinks;
			// Copies the supplied lines, so later changes by the caller do not affect what gets
			// loaded.
			this.omitStoreLines = new List<string>(omitStoreLines);
			this.omitCollectLines = new List<string>(omitCollectLines);
			errListener = iel;
		}

		public OmitReportList GetOmitStoreList()
		{
			if (omitStoreList == null)
			{
				// File entries go in first, and UnionWith keeps an element already present, so a
				// supplied line that duplicates a file line adds nothing.
				HashSet<OmitReportEntry> fileEntries = new HashSet<OmitReportEntry>(new ReportEntryComparer());
				fileEntries.UnionWith(OmitReportList.ReadFile(Funcs.Combine(Funcs.FscrLibDirectory, v.mv(912357286)), errListener));
				// Parse errors in the supplied lines are reported under this formatted text, in
				// the place where file lines use the file name.
				string exExceptionMessage = Funcs.CurrentCultureFormatter(v.mv(912361224), v.mv(912357286), v.mv(912356958));
				fileEntries.UnionWith(OmitReportList.ReadLines(omitStoreLines, new ParseExceptionListener(exExceptionMessage, errListener)));
				omitStoreList = new OmitReportList(moName, fileEntries);
			}
			return omitStoreList;
		}

		public OmitReportList GetOmitReportList()
		{
			if (omitReport == null)
			{
				// Unlike the store list, this one is built from its file alone, with no supplied
				// lines and no duplicate removal.
				omitReport = new OmitReportList(moName, OmitReportList.ReadFile(Funcs.Combine(Funcs.FscrLibDirectory, v.mv(912356977)), errListener));
			}
			return omitReport;
		}

		public OmitCollectList GetOmitCollectList()
		{
			if (omitCollect == null)
			{
				HashSet<OmitCollectEntry> fileEntries = new HashSet<OmitCollectEntry>(new CollectEntryComparer());
				fileEntries.UnionWith(OmitCollectList.ReadFile(Funcs.Combine(Funcs.FscrLibDirectory, v.mv(912356968)), errListener));
				string exExceptionMessage = Funcs.CurrentCultureFormatter(v.mv(912361224), v.mv(912356968), v.mv(912356958));
				fileEntries.UnionWith(OmitCollectList.ReadLines(omitCollectLines, new ParseExceptionListener(exExceptionMessage, errListener)));
				// The DFS flag given at construction is passed on to the list.
				omitCollect = new OmitCollectList(moName, fileEntries, doNotFollowDfsLinks);
			}
			return omitCollect;
		}

		public OmitProcessFilter GetOmitStoreProcessFilter()
		{
			if (omitStoreProcessFilter == null)
			{
				omitStoreProcessFilter = new OmitProcessFilter(moName, OmitProcessFilter.ReadFile(Funcs.Combine(Funcs.FscrLibDirectory, v.mv(912356866)), errListener));
			}
			return omitStoreProcessFilter;
		}

		public OmitErrorFilter GetOmitErrorFilter()
		{
			if (omitErrorFilter == null)
			{
				omitErrorFilter = new OmitErrorFilter(OmitErrorFilter.ReadFile(Funcs.Combine(Funcs.FscrLibDirectory, v.mv(912356899)), errListener), moName);
			}
			return omitErrorFilter;
		}

		public SupportedAgentVersions GetSupportedAgentVersions()
		{
			if (supportedAgentVersions == null)
			{
				string text = Funcs.Combine(Funcs.FscrLibDirectory, v.mv(912357086));
				try
				{
					// Any load failure is only traced; the check below then falls back to the
					// defaults.
					supportedAgentVersions = FSCRLib.Funcs.LoadFromXml<SupportedAgentVersions>(text);
				}
				catch (Exception arg)
				{
					Tracer.TraceFormatInfo(v.mv(912357113), text, arg);
				}
				// A version list that is null, missing or empty is replaced by the default set.
				if (supportedAgentVersions == null || supportedAgentVersions.Versions == null || supportedAgentVersions.Versions.Count == 0)
				{
					supportedAgentVersions = AgentDeploy.CreateDefaultSupportedAgentVersions();
				}
			}
			return supportedAgentVersions;
		}

		public OmitTokeGroupsList GetOmitTokeGroupsList()
		{
			if (omitTokeGroupsList == null)
			{
				omitTokeGroupsList = new OmitTokeGroupsList(OmitTokeGroupsList.ReadFile(Funcs.Combine(Funcs.FscrLibDirectory, v.mv(912357042)), errListener));
			}
			return omitTokeGroupsList;
		}

		public CustomSacl GetCustomSacl()
		{
			if (customSacl == null)
			{
				customSacl = new CustomSacl(CustomSacl.ReadFile(Funcs.Combine(Funcs.FscrLibDirectory, v.mv(912356692)), errListener));
			}
			return customSacl;
		}
	}
}

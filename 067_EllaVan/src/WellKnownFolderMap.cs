/*
 * Fixed lookup from product ids to two folder names, one used for logs and one for short-term
 * data. It is filled once in the constructor and only read afterwards. Unknown ids give null from
 * both getters.
 */
using System;
using System.Collections.Generic;

internal sealed class WellKnownFolderMap
{
	private Dictionary<Guid, PathEntry> _guids;

	public WellKnownFolderMap()
	{
		Initialize();
	}

	public string GetLogsFolder(Guid productId)
	{
		// Returns the first PathEntry constructor argument.
		if (_guids.TryGetValue(productId, out PathEntry kg))

		{
			return kg.GetRelativePath();
		}
		return null;
	}

	public string GetShortTermFolder(Guid productId)
	{
		if (_guids.TryGetValue(productId, out PathEntry kg))
		{
			// Returns the second constructor argument, which several ids share.
			return kg.GetRootName();
		}
		return null;
	}

	private void Initialize()
	{
		_guids = new Dictionary<Guid, PathEntry>();
		// Dictionary.Add throws on a repeated key, so listing an id twice makes construction fail.
		_guids.Add(new Guid("22F49F32-3BA6-47ED-918C-8A82F298D660")
			, new PathEntry("AD Change Reporter for Active Directory", "AD Change Reporter"));

		_guids.Add(new Guid("CBC92163-1755-419D-BBDA-573B17016E67")
			, new PathEntry("AD Change Reporter for Active Directory-Agent", "AD Change Reporter"));

		_guids.Add(new Guid("B361AAEC-C160-48B2-8AC3-18BF9DDC9D14")
			, new PathEntry("AD Change Reporter for Active Directory-Processing Service", "AD Change Reporter"));

		_guids.Add(new Guid("8AE2AE39-B7D4-4634-BC01-A5F53F6676AC")
			, new PathEntry("Ellavan Directory Manager for Active Directory", "EllavanDirectoryManager"));

		_guids.Add(new Guid("BD60F0DC-BF62-4E2E-AEF4-47AE962F7140")
			, new PathEntry("Ellavan Directory Manager for Active Directory-Agent", "EllavanDirectoryManager"));

		_guids.Add(new Guid("715243F7-3BEB-4C0E-893D-A24477B09BED")
			, new PathEntry("Synchronizer for Active Directory", "Cross Platform Synchronizer"));
	}

	private sealed class PathEntry
	{
		private readonly string _folderPath;

		private readonly string _logsPath;

		/// <summary>
		/// Argument order is logs name then short-term name, the reverse of the field declaration
		/// order; GetRelativePath and GetRootName return them respectively.
		/// </summary>
		public PathEntry(string logsPath, string folderPath)
		{
			_folderPath = folderPath;
			_logsPath = logsPath;
		}

		public string GetRelativePath()
		{
			return _logsPath;
		}

		public string GetRootName()
		{
			return _folderPath;
		}
	}
}

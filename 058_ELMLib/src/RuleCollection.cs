/*
 * Holds an in-memory list of Rule objects tied to a folder of *.rule XML files, filling it from
 * that folder on Load and writing it back with Save or SaveAll. Each rule added through Add or
 * loading gets its RuleCollection back-reference set to this collection, and Clear and Remove
 * reset it to null, so membership is tracked on both sides. SaveAll first deletes every top-level
 * *.rule file in the folder and then writes one file per rule in the list. Enabled reports whether
 * any enabled real-time alert rule exists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Xml.Serialization;
using PrivaLio;

namespace ELMLib
{
	public class RuleCollection : ICollection<Rule>, ICloneable
	{
		/// <summary>
		/// Empty until Load, the string constructor or the setter assigns it; Save refuses to write
		/// while it is null or empty.
		/// </summary>
		private string m_folderPath = String.Empty;
		private List<Rule> m_list = new List<Rule>();

		public RuleCollection()
		{
		}

		public RuleCollection(string folderPath)
		{
			Load(folderPath);
		}

		[XmlIgnore]
		public string FolderPath
		{
			get { return m_folderPath; }
			set { m_folderPath = value; }
		}

		public Rule this[int i]
		{
			get { return m_list[i]; }
		}

		/// <summary>
		/// True as soon as one rule is both enabled and of type RealTimeAlerts; an empty list gives
		/// false.
		/// </summary>
		public bool Enabled
		{
			get
			{
				foreach (Rule rule in m_list)
				{
					if (rule.Enabled && rule.Type == RuleType.RealTimeAlerts)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Deep copy: each rule is copied with Rule.Clone into a new list sized to the current
		/// count; this method does not assign the clones' RuleCollection back-reference.
		/// </summary>
		public Object Clone()
		{
			RuleCollection clone = new RuleCollection();
			clone.m_folderPath = m_folderPath;
			clone.m_list = new List<Rule>(m_list.Count);
			foreach (Rule rule in m_list)
			{
				clone.m_list.Add((Rule)(rule.Clone()));
			}
			return clone;
		}

		#region Implementation of ICollection<Rule>

		public void Add(Rule item)
		{
			item.RuleCollection = this;
			m_list.Add(item);
		}

		public void Clear()
		{
			foreach (Rule rule in m_list)
			{
				rule.RuleCollection = null;
			}
			m_list.Clear();
		}

		public bool Contains(Rule item)
		{
			// An item counts only if it is in the list and its back-reference points here, so a
			// rule later passed to Add on another collection is reported absent even though it is
			// still in this list.
			if (m_list.Contains(item) && item.RuleCollection == this)
				return true;
			return false;
		}

		public void CopyTo(Rule[] array, int arrayIndex)
		{
			m_list.CopyTo(array, arrayIndex);
		}

		public int Count
		{
			get { return m_list.Count; }
		}

		public bool IsReadOnly
		{
			get { return false; }
		}

		public bool Remove(Rule item)
		{
			item.RuleCollection = null;
			m_list.Remove(item);
			return true;
		}

		#endregion

		#region Implementation of IEnumerable<Rule>

		public IEnumerator<Rule> GetEnumerator()
		{
			return (IEnumerator<Rule>)m_list.GetEnumerator();
		}

		#endregion

		#region Implementation of IEnumerable

		IEnumerator IEnumerable.GetEnumerator()
		{
			return (IEnumerator)m_list.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// The list is not cleared first, so calling Load twice appends the folder's rules a second
		/// time.
		/// </summary>
		public void Load(string folderPath)
		{
			m_folderPath = folderPath;
			loadRules();
		}

		private void loadRules()
		{
			if (Directory.Exists(m_folderPath))
			{
				// Only top-level *.rule files are read; a file that fails to read or deserialize
				// is logged as a warning and skipped, so one bad file does not stop the rest.
				string[] fileNames = Directory.GetFiles(m_folderPath, "*.rule", SearchOption.TopDirectoryOnly);
				if (fileNames != null && fileNames.Length > 0)
				{
					foreach (string fileName in fileNames)
					{
						try
						{
							Rule r = XmlUtility.XmlStr2Obj<Rule>(File.ReadAllText(fileName));
							r.RuleCollection = this;
							m_list.Add(r);
						}
						catch
						{
							Trace.TraceWarning("Cannot parse file: " + fileName + " To be a rule");
						}
					}
				}
				else if (sessioninterfaces.Shared_Methods.GetTraceLevelFromReg(sessioninterfaces.eSessionProvider.espEventManager))
					Trace.TraceWarning("There are no rules at all");
			}
			else
			{
				// Both "no rules" warnings are written only when
				// Shared_Methods.GetTraceLevelFromReg returns true for espEventManager.
				if (sessioninterfaces.Shared_Methods.GetTraceLevelFromReg(sessioninterfaces.eSessionProvider.espEventManager))
					Trace.TraceWarning("There are no rules at all. The folder " + m_folderPath + " doesn't exist");
			}
		}

		private void internalDeleteRules()
		{
			// Deletes every top-level *.rule file; a failed delete is logged and skipped, and a
			// missing folder does nothing.
			if (Directory.Exists(m_folderPath))
			{
				string[] fileNames = Directory.GetFiles(m_folderPath, "*.rule", SearchOption.TopDirectoryOnly);
				if (fileNames != null && fileNames.Length > 0)
				{
					foreach (string fileName in fileNames)
					{
						try
						{
							File.Delete(fileName);
						}
						catch
						{
							Trace.TraceWarning("Cannot delete file: " + fileName + " To be a rule");
						}
					}
				}
			}
		}

		public bool SaveAll()
		{
			// Old files are removed before writing, so a rule dropped from the list or renamed
			// does not leave its earlier file behind.
			internalDeleteRules();
			// result starts true and flips to false on the first successful Save, so the returned
			// !result is true when at least one rule was written; for saves false, true, false it
			// returns true, and for an empty list false.
			bool result = true;
			foreach (Rule rule in m_list)
			{
				if (Save(rule))
				{
					if (result == true)
						result = false;
				}
			}
			return !result;
		}

		public bool Save(Rule item)
		{
			// With a folder set and a non-null item, the folder is created if missing before the
			// file is written.
			if (String.IsNullOrEmpty(m_folderPath) || item == null)
				return false;
			if (!Directory.Exists(m_folderPath))
				Directory.CreateDirectory(m_folderPath);
			string xmlCnt = XmlUtility.Obj2XmlStr(item);
			// The file name is the rule's Name passed through ConvertNormalToEncodedManObjName
			// plus ".rule", so two rules whose names encode alike write to one file.
			string fileNameWithoutExt = sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(item.Name);
			string fullFileName = Path.Combine(m_folderPath, fileNameWithoutExt + ".rule");
			if (!XmlUtility.WriteToFile(xmlCnt, fullFileName))
			{
				Trace.TraceError(item.Name + " rule is not saved");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Builds the same path Save uses; a missing file counts as success, and only a delete that
		/// throws returns false.
		/// </summary>
		private bool internalDeleteFile(Rule item)
		{
			if (item == null)
				return false;
			string fileName = sessioninterfaces.Shared_Methods.ConvertNormalToEncodedManObjName(item.Name);
			string fullFileName = Path.Combine(m_folderPath, fileName + ".rule");
			if (File.Exists(fullFileName))
			{
				try
				{
					File.Delete(fullFileName);
				}
				catch
				{
					return false;
				}
			}
			return true;
		}
	}
}

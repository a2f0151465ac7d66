/*
 * Defines serializable records for database changes. SQLChangeElem describes one changed object:
 * its change type, path, GUID, time, author and workstation. Its arrDetails ArrayList holds the
 * per-property details. SQLChanges gathers elements in an untyped ArrayList with added, removed
 * and modified counters. SQLObjects wraps the elements in a typed list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrivaLio.CommonData.Common;

namespace PrivaLio.DataBase.SQLCR
{
	[Serializable]
	public class SQLChangeDetails
	{
		public SQLChangeDetails()
		{
			// DateTime.MinValue stands for "no time recorded", the same marker used on
			// SQLChangeElem.
			this.when = DateTime.MinValue;
			this.bDeleted = false;
			this.bOldEmpty = false;
			this.bNewEmpty = false;
		}

		public string strPropName;

		public string strOldVal_Full;

		public string strOldVal;

		public bool bOldEmpty;

		public string strNewVal;

		public bool bNewEmpty;

		public bool bMulti;

		public string WhenChanged;

		public DateTime when;

		public string who = string.Empty;

		public bool bDeleted;

		public ReportChangeType ReportChangeType;
	}

	[Serializable]
	public class SQLChangeElem
	{
		public SQLChangeElem()
		{
			// arrDetails is an untyped ArrayList, so anyone reading it must cast each item.
			this.arrDetails = new ArrayList();
			this.when = DateTime.MinValue;
		}

		public ChangeType ctChangeType;

		public string strObjectType;

		public string strObjectPath;

		public string WhenChanged;

		public string strObjectGuid;

		public DateTime when = DateTime.MinValue;

		public string who = string.Empty;

		public ArrayList arrDetails;

		public string SecurityDescriptor;

		public string ObjectId;

		public string Workstation;
	}

	public class SQLChanges
	{
		public SQLChanges()
		{
			this.changes = new ArrayList();
		}

		public ArrayList changes;

		public long added;

		public long removed;

		public long modified;
	}

	[Serializable]
	public class SQLObjects
	{
		public SQLObjects()
		{
		}

		public SQLObjects(List<SQLChangeElem> m_list_changes)
		{
			// This replaces the default empty list, so passing null leaves sql_changes null.
			this.sql_changes = m_list_changes;
		}

		public List<SQLChangeElem> sql_changes = new List<SQLChangeElem>();
	}
}

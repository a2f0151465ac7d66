/*
 * Extends StateInTimeConfiguration with a status record: when the status was set, the related
 * update command, the status value and a free-text description. All of these are plain read-write
 * properties with no validation.
 */
using System;

namespace SCMLib.StateInTime.StorageAuditConfiguration
{
	public class StateInTimeStateConfiguration : StateInTimeConfiguration
	{
		private DateTime statusDateTime;

		private Guid updateCommandIdentificator;

		private StateInTimeState status;

		/// <summary>
		/// Stays null until assigned, while the date and identifier fields default to
		/// DateTime.MinValue and Guid.Empty.
		/// </summary>
		private string description;

		public DateTime StatusDateTime
		{
			get
			{
				return this.statusDateTime;
			}
			set
			{
				this.statusDateTime = value;
			}
		}

		public Guid UpdateCommandIdentificator
		{
			get
			{
				return this.updateCommandIdentificator;
			}
			set
			{
				this.updateCommandIdentificator = value;
			}
		}

		public StateInTimeState Status
		{
			get
			{
				return this.status;
			}
			set
			{
				this.status = value;
			}
		}

		public string Description
		{
			get
			{
				return this.description;
			}
			set
			{
				this.description = value;
			}
		}
	}
}

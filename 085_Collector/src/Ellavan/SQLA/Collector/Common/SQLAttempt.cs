/*
 * Flag and scheduler-task enumerations; OperationType values are single bits that combine, and All
 * sets every bit.
 */
using System;

namespace Ellavan.SQLA.Collector.Common
{
	[Flags]
	public enum OperationType : byte
	{
		None = 0,
		SendMail = 1,
		Logons = 2,
		Snapshot = 4,
		Dml = 8,
		RestoreBackup = 16,
		ForceSit = 32,
		All = 255,
	}

	/// <summary>
	/// Тип задания планировщика
	/// </summary>
	public enum TaskType : byte
	{
		None = 0,
		Sync,
		Daily,
		Status
	}
}

/*
 * Holds a task's settings, which FromTaskInfo copies in. Private setters keep other code from
 * changing them afterwards.
 */
using System;
using Ellavan.Vma.Common;
using Ellavan.Vma.Common.Configurations;

internal sealed class TaskDescriptor
{
	/// <summary>
	/// The Guid constructor throws on null or malformed text, so a bad task or collector identifier
	/// fails here. CollectorGuid comes from the collector configuration, not from the task.
	/// </summary>
	internal static TaskDescriptor FromTaskInfo(Ellavan.Vma.Common.TaskInfo taskInfo)
	{
		return new TaskDescriptor
		{
			SavePath = taskInfo.SavePath,
			ItemValue = taskInfo.ItemValue,
			ServerName = taskInfo.ServerName,
			FolderName = taskInfo.FolderName,
			CollectorGuid = new Guid(CollectorConfigStorePaths.CollectorGuid),
			ManagedObjectGuid = new Guid(taskInfo.ManagedObjectGuid),
			ManagedObjectName = taskInfo.ManagedObjectName
		};
	}

	public Guid CollectorGuid
	{
		get;
		private set;
	}

	public Guid ManagedObjectGuid
	{
		get;
		private set;
	}

	public string SavePath
	{
		get;
		private set;
	}

	public string ServerName
	{
		get;
		private set;
	}

	public string ItemValue
	{
		get;
		private set;
	}

	public string ManagedObjectName
	{
		get;
		private set;
	}

	public string FolderName
	{
		get;
		private set;
	}
}

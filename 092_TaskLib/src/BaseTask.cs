/*
 * Base for tasks identified by an ID together with a TaskType. Equality, hashing and text output
 * all depend only on this pair, so two instances with the same pair count as the same task in
 * queues and lookups.
 */
using System;

namespace TaskLib
{
	public abstract class BaseTask : ITask
	{
		public readonly string TaskID;
		public readonly TaskType TaskType;
		///<summary>
		/// Performs execution of particular task
		///</summary>
		///<returns> Execution status > Success or RetryNeeded</returns>
		public abstract TaskExecutionStatusEnum Execute();

		public BaseTask(string id, TaskType type)
		{
			this.TaskID = id;
			this.TaskType = type;
		}

		public override bool Equals(object obj)
		{
			if (obj == null) return false; 
			BaseTask o = obj as BaseTask;
			
			// Both ID and type must match, so one ID used with two different types gives two
			// distinct tasks.
			return null != o && this.TaskID == o.TaskID && this.TaskType == o.TaskType;
		}

		public override int GetHashCode()
		{
			// Uses the same two fields as Equals, so equal tasks always hash alike.
			return this.TaskID.GetHashCode() ^ this.TaskType.GetHashCode();
		}

		public override string ToString()
		{
			return String.Format("{0}: {1}", this.TaskID, this.TaskType);
		}
	}	
}

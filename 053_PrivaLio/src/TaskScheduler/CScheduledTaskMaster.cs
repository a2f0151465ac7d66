/*
 * Manages one scheduled task, found by the name stored in the static jobName field, so SetJobName
 * must run before any operation or GetJobName throws. Most accessors open the task through GetTask
 * or GetOrCreateTask, read or change one setting, then save and close it, so calls do not share an
 * open task object. GetOrCreateTask creates a missing task only when AutoCreateTask is set, and
 * CreateTask gives a new task a daily 3:00 trigger and points it at the running assembly. The
 * CreateScheduledTask overloads chain these setters to configure a whole task in one call.
 * DailyTrigger and MonthlyDOWTrigger store schedule values in inherited trigger fields.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;

namespace PrivaLio.TaskScheduler
{
	public class CScheduledTaskMaster
	{
		/// <summary>
		/// When non-empty, CreateScheduledTask uses this as the application path and its text up to
		/// the last backslash as the working directory, overriding the values passed in.
		/// </summary>
		public static string product_exe_name = String.Empty;
        /// <summary>
        /// When false, GetOrCreateTask throws for a missing task; the CreateScheduledTask overloads
        /// still create it because they call CreateTask directly.
        /// </summary>
        public static bool AutoCreateTask = false;
        /// <summary>
        /// Controls whether a task with no triggers gets the default daily 3:00 trigger, both in
        /// CreateTask and in CreateScheduledTask when no start time is given.
        /// </summary>
        public static bool bSetTriggerForNCRMTasks = true;

		static public string GetReportWarningNoSnapshots()
		{
			return LocalizedResources.ResourceText217();
		}

		#region  Public Members
		/// <summary>
		/// Opens the task only to test that it exists, then closes it again.
		/// </summary>
		public static bool IsCreated
		{
			get 
			{
				Task pTask = GetTask();
				if( pTask == null )
					return false;

				pTask.Close();
				return true;
			}
		}

		/// <summary>
		/// Goes through GetOrCreateTask, so it throws for a missing task when AutoCreateTask is
		/// false; the array keeps the collection's order.
		/// </summary>
		public static Trigger[] GetTaskTriggersList()
		{
			Task pTask = GetOrCreateTask();
			Trigger[] arTriggers = new Trigger[pTask.Triggers.Count];
			for( int i = 0; i < pTask.Triggers.Count; i++ )
			{
				arTriggers[i] = pTask.Triggers[i];
			}

			return arTriggers;
		}

		/// <summary>
		/// Returns false only when the task is missing; otherwise true, and the task is saved only
		/// when DisplayPropertySheet returns true.
		/// </summary>
		public static bool ShowPages()
		{
			bool bRes = true;
			Task pTask = GetTask();
			if( pTask == null )
			{
				return false;
			}
			if( pTask.DisplayPropertySheet(Task.PropPages.Schedule) )
				pTask.Save();

			return bRes;
		}

		/// <summary>
		/// A null or empty name falls back to the running assembly's path; if resolving it throws,
		/// the name is left unchanged but the task is still saved.
		/// </summary>
		public static void SetApplicatioName(string str)
		{
			Task pTask = GetOrCreateTask();
			if( (str == null) || (str.Length == 0) )
			{
				String strPath;
				try
				{
					strPath = GetAssemblyLocation();
					pTask.ApplicationName = strPath;
				}
				catch( System.Exception ) { }
			}
			else
				pTask.ApplicationName = str;

			pTask.Save();
			pTask.Close();
		}

		public static string GetApplicatioName()
		{
			Task pTask = GetOrCreateTask();
			string strAppName = pTask.ApplicationName;
			pTask.Close();
			return strAppName;
		}
		
		/// <summary>
		/// Same fallback as SetApplicatioName, but keeps only the directory part of the assembly
		/// path.
		/// </summary>
		public static void SetWorkingDirectory(string str)
		{
			Task pTask = GetOrCreateTask();
			if( (str == null) || (str.Length == 0) )
			{
				String strPath;
				try
				{
					strPath = GetAssemblyLocation();
					pTask.WorkingDirectory = Path.GetDirectoryName( strPath );
				}
				catch( System.Exception ) { }
			}
			else
				pTask.WorkingDirectory = str;

			pTask.Save();
            pTask.Close();
		}

		public static string GetWorkingDirectory()
		{
			Task pTask = GetOrCreateTask();
			string strAppName = pTask.WorkingDirectory;
			pTask.Close();
			return strAppName;
		}

		public static string WorkingDirectory()
		{
			return GetApplicatioName();
		}

		// Helper:
		protected static Task CreateTask()
		{
			// A task that comes back with no triggers gets DailyTrigger(3, 0, 1), 3:00 every day,
			// so it can run without further setup.
			ScheduledTasks pFolder = new ScheduledTasks();
			Task ptask = pFolder.CreateTask(GetJobName());
			if( ptask.Triggers.Count == 0 )
			{
                if (bSetTriggerForNCRMTasks)
                {
                    // each of tasks need initial triggers.
                    ptask.Triggers.Add(new DailyTrigger(3, 0, 1)); // EveryDay 3am
                }
			}

			// Path errors are swallowed, leaving both settings unset, yet the task is still saved
			// and returned open for the caller to close.
			String strPath;
			try
			{
				strPath = GetAssemblyLocation();
				ptask.WorkingDirectory = Path.GetDirectoryName( strPath );
				ptask.ApplicationName = strPath;
			}
			catch( System.Exception ) { }

			ptask.Save(); 
			return ptask;
		}

		/// <summary>
		/// If reading the entry assembly's location throws, for example when GetEntryAssembly
		/// returns null, the executing assembly's location is used instead.
		/// </summary>
		private static String GetAssemblyLocation()
        {
            string location;
            try
            {
                location = Assembly.GetEntryAssembly().Location;
            }
            catch (System.Exception)
            {
                location = Assembly.GetExecutingAssembly().Location;
            }
            return location;
		}

		// Helper:
		protected static Task GetOrCreateTask()
		{
			// A missing task raises the not-defined message unless AutoCreateTask lets CreateTask
			// make one.
			Task ptask = GetTask();
			if( ptask == null ) 
			{
				if( !AutoCreateTask )
				{
					throw new Exception(TranslationString.AT_ScheduledTask_is_not_defined);
				}
			}

			if( ptask == null )
				ptask = CreateTask();

			return ptask;
		}

		public static void SetCmdLineParameters( String parameters )
		{
			Task pTask = GetOrCreateTask();
			pTask.Parameters = parameters;
			pTask.Save();
			pTask.Close();
		}

		public static String GetCmdLineParameters()
		{
            // Unlike the setters, a missing task gives an empty string instead of creating the
            // task or throwing.
            Task pTask = GetTask();
            if (pTask == null)
            {
                return string.Empty;
            }
			String strRes = pTask.Parameters;
			pTask.Close();
			return strRes;
		}

		public static void SetAccountInformation(String login, String password)
		{
			Task pTask = GetOrCreateTask();
			pTask.SetAccountInformation(login, password);
			pTask.Save();
			pTask.Close();
		}

		public static String GetAccountInformation()
		{
			Task pTask = GetOrCreateTask();
			String sRes = String.Empty;
			sRes = pTask.GetAccountInformation();
			pTask.Save();
			pTask.Close();
			return sRes;	
		}

		/// <summary>
		/// The bitwise mask changes only the Disabled flag and keeps all other flags.
		/// </summary>
		public static void SetTaskSheduledStatus(bool isTaskScheduled)
		{
			Task pTask = GetOrCreateTask();
			if( isTaskScheduled )
				pTask.Flags &= ~(TaskFlags.Disabled);
			else
				pTask.Flags |= TaskFlags.Disabled;

			pTask.Save();
			pTask.Close();
		}

		public static void SetTaskLogonType(bool isPasswordBased)
		{
			Task pTask = GetOrCreateTask();
			if( isPasswordBased )
				pTask.Flags &= ~(TaskFlags.RunOnlyIfLoggedOn);
			else
				pTask.Flags |= TaskFlags.RunOnlyIfLoggedOn;

			pTask.Save();
			pTask.Close();
		}

		/// <summary>
		/// Reports the task as scheduled unless the Disabled bit is set.
		/// </summary>
		public static bool GetTaskSheduledStatus()
		{
			Task pTask = GetOrCreateTask();
			if( ((int)pTask.Flags & (int)TaskFlags.Disabled) > 0 )
			{
				pTask.Close();
				return false;
			}

			pTask.Close();
			return true;
		}

		/// <summary>
		/// Creates the task even when AutoCreateTask is false; errors go to strErr and the trace,
		/// and the result only says whether GetTask finds the task afterwards.
		/// </summary>
		public static bool CreateScheduledTask(ref String strErr)
		{
			Task ptask = null;
			bool res = false;
			try
			{
				ptask = GetTask();
				if( ptask == null )
					ptask = CreateTask();

				ptask.Close();
			}
			catch(System.Exception e)
			{
				strErr = e.Message;
				Trace.TraceError("GIU4542,4569: " + e.Message + (e.InnerException == null ? "" : e.InnerException.ToString()));
				Trace.TraceError("GIU4570: " + e.StackTrace);
			}
			if( GetTask() != null )
				res = true;

			return res;
		}

        /// <summary>
        /// Removes every trigger and saves; a missing task gives false and nothing is created.
        /// </summary>
        public static bool ClearTaskTriggers()
        {
            Task ptask = GetTask();
            if (ptask != null)
            {
                ptask.Triggers.Clear();
                ptask.Save();
                ptask.Close();
                return true;
            }
            return false;
        }

		public static bool CreateScheduledTask(String cmdLineParameters, bool isTaskScheduled, String strUserName, String strPass, ref String strErr)
		{
			return CreateScheduledTask(cmdLineParameters, isTaskScheduled, strUserName, strPass, null, null, ref strErr);
		}

		public static bool CreateScheduledTask(String cmdLineParameters, bool isTaskScheduled, String strUserName, String strPass, String applicName, String workingDirectory, ref String strErr)
		{
			return CreateScheduledTask(cmdLineParameters, isTaskScheduled, true, strUserName, strPass, applicName, workingDirectory, null, 0, 0, ref strErr);
		}
		
		/// <summary>
		/// Triggers are set on the task opened here, which is then saved and closed; each later
		/// setter reopens the task by name, changes one setting and saves. An exception stops the
		/// remaining steps and is copied to strErr, yet the result is still true when the task
		/// exists, so a partly configured task reports success.
		/// </summary>
		public static bool CreateScheduledTask(String cmdLineParameters, bool isTaskScheduled, bool isPasswordLogonType, String strUserName, String strPass, String applicName, String workingDirectory, DateTime? start, int interval, int duration, ref String strErr)
		{
			bool res = false;
			try
			{
				Task ptask = GetTask();
				if( ptask == null )
					ptask = CreateTask();

				// set task start time:
				if( start != null )
				{
					// A start time replaces every trigger with one daily trigger at its hour and
					// minute; date and seconds are dropped, so 14:30:45 gives 14:30.
					DateTime tmTask = (DateTime)start;
					DailyTrigger dt = new DailyTrigger((short)(tmTask.Hour), (short)(tmTask.Minute), 1);
					dt.DurationMinutes = duration;
					dt.IntervalMinutes = interval;
					ptask.Triggers.Clear();
					ptask.Triggers.Add(dt);
				}
				else if ((ptask.Triggers.Count == 0) && bSetTriggerForNCRMTasks)
				{
					ptask.Triggers.Add(new DailyTrigger(3, 0, 1)); // EveryDay 3am
				}

                try
                {
                    GetTaskTriggersList();

                    // Set durationMinutes for all scheduled tasks to long enough period of time.
                    foreach (Trigger tr in ptask.Triggers)
                    {
                        // Each trigger with DurationMinutes of -1 gets 60 * 9999 = 599940 minutes;
                        // errors in this pass are ignored so the task is still saved.
                        if (tr.DurationMinutes == -1) //When DurationMinutes == -1, task doesn't stop in XP OS.
                        {
                            tr.DurationMinutes = 60 * 9999; //9999 hours
                        }
                    }
                }
                catch (Exception) { }
				// Saved and closed before the setters below, since each opens its own copy of the
				// task and saves it.
				ptask.Save();
				ptask.Close();
                SetTaskLogonType(isPasswordLogonType);
				if( (cmdLineParameters  != null) && (cmdLineParameters.Length > 0) )
					SetCmdLineParameters( cmdLineParameters );
				SetTaskSheduledStatus(isTaskScheduled);
				
                // do we use NCRM from desktop icon?
                if (!string.IsNullOrEmpty(product_exe_name))
                {
                    // C:\App\prog.exe gives C:\App\ with the trailing backslash; a name with no
                    // backslash gives an empty string, which SetWorkingDirectory replaces with the
                    // assembly directory.
                    workingDirectory =
                        product_exe_name.Substring(0, product_exe_name.LastIndexOf("\\") + 1);
                    applicName = product_exe_name;
                }

                SetApplicatioName(applicName);
				SetWorkingDirectory(workingDirectory);
				
				// Account data is set only when a user name is given; the password is passed as it
				// is.
				if( (strUserName != null) && (strUserName.Length > 0) )
					SetAccountInformation(strUserName, strPass);
			}
			catch( System.Exception e )
			{
				strErr = e.Message;
				Trace.TraceError("GIU4542,4569: " + e.Message + (e.InnerException == null ? "" : e.InnerException.ToString()));
				Trace.TraceError("GIU4570: " + e.StackTrace);
			}

			if( GetTask() != null )
				res = true;

			return res;
		}

		/// <summary>
		/// applicName and workingDirectory are null, so both fall back to the assembly path unless
		/// product_exe_name is set.
		/// </summary>
		public static bool SetScheduledTaskInfo(String cmdLineParameters, bool isTaskScheduled, String strUserName, String strPass, ref String strErr)
		{
			return CreateScheduledTask(cmdLineParameters, isTaskScheduled, strUserName, strPass, null, null, ref strErr);
		}

		/// <summary>
		/// Always passes a start time, so existing triggers are replaced by one daily trigger;
		/// logon is password-based.
		/// </summary>
		public static bool SetScheduledTaskInfo(String cmdLineParameters, bool isTaskScheduled, String strUserName, String strPass, DateTime start, int interval, int duration, ref String strErr)
		{
			return CreateScheduledTask(cmdLineParameters, isTaskScheduled, true, strUserName, strPass, null, null, start, interval, duration, ref strErr);
		}
		#endregion

		#region Protected members
		/// <summary>
		/// An ArgumentException from OpenTask is treated as a missing task; the exception
		/// GetJobName throws for an empty name is not caught here.
		/// </summary>
		protected static Task GetTask()
		{
			Task pTask = null;
			try
			{
				ScheduledTasks pFolder = new ScheduledTasks();
				pTask = pFolder.OpenTask( GetJobName() );
			}
			catch(System.ArgumentException) 
			{
				return null;
			}

			return pTask;
		}

		/// <summary>
		/// Every exception is swallowed, including the one GetJobName throws for an empty name.
		/// </summary>
		public static void DeleteTask()
		{
			try
			{
				ScheduledTasks pFolder = new ScheduledTasks();
				pFolder.OpenTask( GetJobName() ).Delete();
			}
			catch
			{
				return;
			}
		}

		/// <summary>
		/// True only when the task exists and its Status is Disabled; this reads Status, not the
		/// Disabled flag GetTaskSheduledStatus checks.
		/// </summary>
		public static bool Disabled
		{
			get
			{
				Task pTask = null;
				
				try
				{
					ScheduledTasks pFolder = new ScheduledTasks();
					pTask = pFolder.OpenTask( GetJobName() );
				}
				catch(System.ArgumentException) { } 
				
				if(pTask != null)
					if(pTask.Status == TaskStatus.Disabled)
						return true;

				return false;
			}
		}

		public static string GetJobName()
		{
			// An empty name, the initial value of jobName, throws the not-defined message.
			if(jobName.Length == 0)
				throw new Exception(TranslationString.AT_ScheduledTask_is_not_defined);

			return jobName;
		}

		public static void SetJobName(string jobName)
		{
			CScheduledTaskMaster.jobName = jobName;
		}
		#endregion

		#region Private Members
		protected static string jobName = string.Empty;
		#endregion
	}
	/// <summary>
	/// new DailyTrigger(3, 0, 1), as CreateTask uses it, starts at 3:00 with a day interval of 1;
	/// arguments are cast to ushort.
	/// </summary>
	public class DailyTrigger : StartableTrigger
	{
		public DailyTrigger(short startHour, short startMinutes, short daysInterval)
		{
			this.SetStartTime((ushort)startHour, (ushort)startMinutes);
			this.typeAndInfo.triggerType = TriggerType.Daily;
			this.typeAndInfo.typeInfo.Daily.daysInterval = (ushort)daysInterval;
		}

		public short DaysInterval
		{
			get
			{
				return (short)this.typeAndInfo.typeInfo.Daily.daysInterval;
			}
			// Writes the field and then calls SyncTrigger, which the constructor does not do.
			set
			{
				this.typeAndInfo.typeInfo.Daily.daysInterval = (ushort)value;
				this.SyncTrigger();
			}
		}
	}
	/// <summary>
	/// Each enum argument is cast through short to ushort into the MonthlyDOW fields.
	/// </summary>
	public class MonthlyDOWTrigger : StartableTrigger
	{
		public MonthlyDOWTrigger(
			short startHour, 
			short startMinutes, 
			DaysOfTheWeek daysOfTheWeek, 
			WhichWeek whichWeeks, 
			MonthsOfTheYear months)
		{
			this.SetStartTime((ushort)startHour, (ushort)startMinutes);
			this.typeAndInfo.triggerType = TriggerType.MonthlyDOW;
			this.typeAndInfo.typeInfo.MonthlyDOW.wWhichWeek		= (ushort)(short)whichWeeks;
			this.typeAndInfo.typeInfo.MonthlyDOW.rgfDaysOfTheWeek  = (ushort)(short)daysOfTheWeek;
			this.typeAndInfo.typeInfo.MonthlyDOW.rgfMonths = (ushort)(short)months;
		}

		public DaysOfTheWeek WeekDays
		{
			get
			{
				return (DaysOfTheWeek)this.typeAndInfo.typeInfo.MonthlyDOW.rgfDaysOfTheWeek;
			}
			// As with DaysInterval, each setter here writes its field and then calls SyncTrigger.
			set
			{
				this.typeAndInfo.typeInfo.MonthlyDOW.rgfDaysOfTheWeek = (ushort)value;
				this.SyncTrigger();
			}
		}

		public short WhichWeeks
		{
			get
			{
				return (short) this.typeAndInfo.typeInfo.MonthlyDOW.wWhichWeek;
			}
			set
			{
				this.typeAndInfo.typeInfo.MonthlyDOW.wWhichWeek = (ushort)value;
				this.SyncTrigger();
			}
		}

		public MonthsOfTheYear Months
		{
			get
			{
				return (MonthsOfTheYear) this.typeAndInfo.typeInfo.MonthlyDOW.rgfMonths;
			}
			set
			{
				this.typeAndInfo.typeInfo.MonthlyDOW.rgfMonths = (ushort)value;
				this.SyncTrigger();
			}
		}
	}
}

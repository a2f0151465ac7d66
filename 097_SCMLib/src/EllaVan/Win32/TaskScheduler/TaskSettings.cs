/*
 * Reads a Task Scheduler settings COM object as .NET values: the execution time limit as a
 * TimeSpan, the hidden flag, idle settings and a process priority class. The idle settings wrapper
 * is built in the constructor and disposed in ReleaseManagedData.
 */
using SCMLib.TaskScheduler;
using SCMLib.TaskScheduler.Interop;
using System;
using System.Diagnostics;


namespace EllaVan.Win32.TaskScheduler
{
    internal sealed class TaskSettings : ComHolder
    {
        private readonly ITaskSettings _settings;
        private readonly IdleSettings _idleSettings;

        internal TaskSettings(ITaskSettings settings) : base(settings)
        {
            _settings = settings;
            // Built once, so every IdleSettings read returns this same wrapper, the one that
            // ReleaseManagedData disposes.
            _idleSettings = new IdleSettings(settings.IdleSettings);
        }

        protected override void ReleaseManagedData()
        {
            IdleSettings.Dispose();
        }

        public TimeSpan ExecutionTimeLimit
        {
            // Task.StringToTimeSpan converts the scheduler's string value on each read.
            get { return Task.StringToTimeSpan(_settings.ExecutionTimeLimit); }
        }

        public bool Hidden
        {
            get { return _settings.Hidden; }
        }

        public IdleSettings IdleSettings
        {
            get { return _idleSettings; }
        }

        public ProcessPriorityClass Priority
        {
            get
            {
                // Several scheduler levels share one class: 2 and 3 give AboveNormal, 4 to 6 give
                // Normal, 9 and 10 give Idle.
                switch (_settings.Priority)
                {
                    case 0:
                        return ProcessPriorityClass.RealTime;
                    case 1:
                        return ProcessPriorityClass.High;
                    case 2:
                    case 3:
                        return ProcessPriorityClass.AboveNormal;
                    case 4:
                    case 5:
                    case 6:
                        return ProcessPriorityClass.Normal;
                    case 7:
                    case 8:
                        return ProcessPriorityClass.BelowNormal;
                    case 9:
                    case 10:
                        return ProcessPriorityClass.Idle;
                    // Any value outside 0 to 10, such as -1 or 11, is treated as Normal.
                    default:
                        return ProcessPriorityClass.Normal;
                }
            }
        }
    }
}

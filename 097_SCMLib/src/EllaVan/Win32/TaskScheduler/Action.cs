using System;
using SCMLib.Properties;
using SCMLib.TaskScheduler;
using SCMLib.TaskScheduler.Interop;

namespace EllaVan.Win32.TaskScheduler
{
    /// <summary>Provides a base for actions.</summary>
    internal abstract class Action : ComHolder
    {
        /// <summary>
        /// Hold on to a reference to IAction so it doesn't get destoyed before base class
        /// </summary>
        protected readonly IAction action;

        /// <summary>Initializes a new instance of the Action class. </summary>
        /// <param name="iAction"></param>
        protected Action(IAction iAction) : base(iAction)
        {
            action = iAction;
        }

        /// <summary>Gets the identifier of the action.</summary>
        /// <value>The identifier of the action.</value>
        public virtual string Id
        {
            get { return action.Id; }
        }

        /// <summary>Provides a string representation of an action.</summary>
        /// <returns>A string representation of an action.</returns>
        public override string ToString()
        {
            // Goes through the virtual Id, so a subclass that overrides Id changes this text too.
            return Id;
        }

        /// <summary>
        /// Picks the wrapper class from the COM action's type, so callers only ever receive an
        /// ExecAction or an UnsupportedAction.
        /// </summary>
        internal static Action CreateAction(IAction iAction)
        {
            switch (iAction.Type)
            {
                // These action types are kept only as placeholders; their settings are not
                // exposed.
                case TaskActionType.SendEmail:
                case TaskActionType.ShowMessage:
                case TaskActionType.ComHandler:
                    return new UnsupportedAction(iAction);
                // Every action type other than the three above is cast to IExecAction, so a new
                // action type reaches this branch too.
                default:
                    return new ExecAction((IExecAction) iAction);
            }
        }
    }

    /// <summary>A collection used to store actions.</summary>
    internal sealed class ActionCollection : ComHolder, System.Collections.Generic.IEnumerable<Action>
    {
        private readonly IActionCollection iActionCollection;

        internal ActionCollection(IActionCollection iActionCollection) : base(iActionCollection)
        {
            this.iActionCollection = iActionCollection;
        }

        public System.Collections.Generic.IEnumerator<Action> GetEnumerator()
        {
            // Each call opens a fresh COM enumerator, so the collection can be walked more than
            // once.
            return new Enumerator(iActionCollection.GetEnumerator());
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private sealed class Enumerator : ComHolder, System.Collections.Generic.IEnumerator<Action>
        {
            private readonly System.Collections.IEnumerator enumerator;

            public Enumerator(System.Collections.IEnumerator enumerator) : base(enumerator)
            {
                this.enumerator = enumerator;
            }

            public Action Current
            {
                // Each read builds a new wrapper, so two reads of Current for the same element
                // give distinct objects.
                get { return Action.CreateAction((IAction) enumerator.Current); }
            }

            object System.Collections.IEnumerator.Current
            {
                get { return Current; }
            }

            public bool MoveNext()
            {
                return enumerator.MoveNext();
            }

            public void Reset()
            {
                // Does nothing when the enumerator passed in was null.
                enumerator?.Reset();
            }
        }
    }

    /// <summary>
    /// Represents a trigger that starts a task when the system is booted.
    /// </summary>
    internal sealed class BootTrigger : Trigger
    {
        /// <summary>
        /// Returns the trigger string.
        /// </summary>
        /// <param name="separator"></param>
        /// <returns>A string for the trigger.</returns>
        protected override string V2GetTriggerString(string separator = "G")
        {
            // The separator is ignored; a boot trigger has no settings to list.
            return TaskSchedulerResources.TriggerBoot1;
        }
    }

    /// <summary>
    /// Provides an action that executes a command-line operation. For details about this class's properties and methods, see the <a href="http://msdn2.microsoft.com/en-us/library/aa380953.aspx">IExecAction Interface</a> topic in the Windows SDK documentation.
    /// </summary>
    internal sealed partial class ExecAction : Action
    {
        internal ExecAction(IExecAction iAction) : base(iAction)
        {
        }

        /// <summary>Gets the path to an executable file.</summary>
        /// <value>The path to an executable file.</value>
        public string Path
        {
            // Each read goes to the COM object; values are never cached here.
            get { return ((IExecAction) action).Path; }
        }

        /// <summary>Gets the arguments associated with the command-line operation.</summary>
        /// <value>The arguments associated with the command-line operation.</value>
        public string Arguments
        {
            get { return ((IExecAction) action).Arguments; }
        }

        /// <summary>Gets the directory that contains either the executable file or the files that are used by the executable file.</summary>
        /// <value>The directory that contains either the executable file or the files that are used by the executable file.</value>
        public string WorkingDirectory
        {
            get { return ((IExecAction) action).WorkingDirectory; }
        }

        /// <summary>Provides a string representation of an executable action.</summary>
        /// <returns>A string representation of an executable action.</returns>
        public override string ToString()
        {
            // The resource format receives Path, Arguments, WorkingDirectory and Id as
            // placeholders 0 to 3, in that order.
            return string.Format(TaskSchedulerResources.ExecAction, Path, Arguments, WorkingDirectory, Id);
        }
    }

    /// <summary>Provides access to all of the conditions that are associated with a task.</summary>
    internal sealed class IdleSettings : ComHolder
    {
        private readonly IIdleSettings idleSettings;

        internal IdleSettings(IIdleSettings iIdleSettings) : base(iIdleSettings)
        {
            idleSettings = iIdleSettings;
        }

        /// <summary>Gets the amount of time for which the computer must be in idle state.</summary>
        /// <value>The amount of time for which the computer must be in idle state.</value>
        public TimeSpan IdleDuration
        {
            // The COM property holds the duration as a string, so each read converts it again and
            // nothing is cached.
            get { return Task.StringToTimeSpan(idleSettings.IdleDuration); }
        }

        /// <summary>Gets the amount of time that the Task Scheduler will wait for an idle condition to occur.</summary>
        /// <value>The amount of time that the Task Scheduler will wait for an idle condition to occur.</value>
        public TimeSpan WaitTimeout
        {
            get { return Task.StringToTimeSpan(idleSettings.WaitTimeout); }
        }
    }

    /// <summary>
    /// Represents a trigger that starts a task when the computer goes into an idle state.
    /// </summary>
    internal sealed class IdleTrigger : Trigger
    {
        /// <summary>
        /// Returns the trigger string.
        /// </summary>
        /// <param name="separator"></param>
        /// <returns>A string for the trigger.</returns>
        protected override string V2GetTriggerString(string separator = "G")
        {
            // The separator is ignored; an idle trigger has no settings to list.
            return TaskSchedulerResources.TriggerIdle1;
        }
    }
}

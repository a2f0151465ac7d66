using System;

namespace Ellavan.ALE.ViewModels.Common.Commands
{
    /// <summary>
    /// Runs an action; without a canExecute check it is always enabled.
    /// </summary>
    public class RelayCommand : RaisableCommand
    {
        private readonly Action execute;
        private readonly Func<bool> canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public override bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute();
        }

        public override void Execute(object parameter)
        {
            execute();
        }
    }

    /// <summary>
    /// Runs an action on the command parameter.
    /// </summary>
    public class RelayCommand<T> : RaisableCommand
    {
        private readonly Action<T> execute;
        private readonly Func<T, bool> canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        public override bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute((T)parameter);
        }

        public override void Execute(object parameter)
        {
            execute((T)parameter);
        }
    }
}

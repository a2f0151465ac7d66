using System;
using System.Windows.Input;

namespace Ellavan.ALE.ViewModels.Common.Commands
{
    /// <summary>
    /// A command whose owner tells the view when CanExecute may have changed.
    /// </summary>
    public abstract class RaisableCommand : ICommand
    {
        public event EventHandler CanExecuteChanged;

        public abstract bool CanExecute(object parameter);

        public abstract void Execute(object parameter);

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}

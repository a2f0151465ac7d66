using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Threading;

namespace Ellavan.ALE.ViewModels.Common
{
    /// <summary>
    /// Base of the view models: change notification and a way back to the thread the view model
    /// was made on.
    /// </summary>
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        // The UI thread's context when the view model is built there (the WPF dispatcher's);
        // without one, actions run at once on the calling thread.
        private readonly SynchronizationContext synchronizationContext = SynchronizationContext.Current;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void RaisePropertyChanged<TProperty>(Expression<Func<object, TProperty>> property)
        {
            RaisePropertyChanged(Reflector<object>.Name(property));
        }

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            return SetProperty(ref field, value, null, propertyName);
        }

        /// <summary>
        /// Stores a changed value, raises PropertyChanged, then runs onChanged; an equal value
        /// does nothing.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, Action onChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;

            field = value;
            RaisePropertyChanged(propertyName);
            onChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Runs the action on the view model's UI thread, waiting for it; off a UI it runs here.
        /// </summary>
        protected void DispatchAction(Action action)
        {
            if (synchronizationContext == null || synchronizationContext == SynchronizationContext.Current)
                action();
            else
                synchronizationContext.Send(_ => action(), null);
        }
    }
}

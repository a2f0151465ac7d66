/*
 * Declares a single Notification flag whose changes are raised through INotifyPropertyChanged.
 */
using System.ComponentModel;
using Ellavan.ALE.DomainModel.ActiveDirectory;

internal interface INotificationState : INotifyPropertyChanged
{
    bool Notification { get; }

}

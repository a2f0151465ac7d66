namespace Ellavan.Spa.Services.SpaServiceHost.Tasks
{
    using System;

    /// <summary>
    /// The host's background task manager (BackgroundTaskManager), as the host's services keep
    /// and dispose it.
    /// </summary>
    internal interface IBackgroundTaskManager : Ellavan.Spa.Common.Core.Tasks.IBackgroundTaskManager, IDisposable
    {
    }
}

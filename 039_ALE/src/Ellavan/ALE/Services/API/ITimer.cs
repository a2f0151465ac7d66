/*
 * Declares a timer contract. Start registers a callback that receives a CancellationToken, Change
 * reschedules the timer, and stopping can be synchronous or asynchronous.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
namespace Ellavan.ALE.Services.API
{
    public interface ITimer
    {
        bool IsStarted { get; }
        void Start(Action<CancellationToken> callback, double dueTime, double period);
        void Change(double dueTime, double period);
        Task StopAsync();
        void Stop();
    }
}

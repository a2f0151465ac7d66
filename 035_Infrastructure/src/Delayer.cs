using System.Threading;

using Ellavan.ALE.Infrastructure.API.Services;

/// <summary>
/// Blocks the calling thread for the given number of seconds.
/// </summary>
internal sealed class Delayer : IDelayer
{
    public void Delay(int secondsTimeout)
    {
        Thread.Sleep(secondsTimeout * 1000);
    }
}

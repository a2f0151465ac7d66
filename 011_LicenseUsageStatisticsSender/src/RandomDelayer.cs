/*
 * Blocks the calling thread for a random whole number of minutes below two hours.
 */
using System;

internal sealed class RandomDelayer
{
    private readonly TimeSpan watchdogMaxDuration = TimeSpan.FromHours(2);

    public void WaitRandomDelay()
    {
        System.Threading.Thread.Sleep(CalculateWatchdogDurationMs());
    }

    private int CalculateWatchdogDurationMs()
    {
        TimeSpan watchdogDuration = watchdogMaxDuration;

        Random random = new Random();

        int randomMinDuration = 0;

        // Next excludes its upper bound, so the wait is 0 to 119 minutes. For example, 45 minutes
        // becomes 2,700,000 ms.
        watchdogDuration = TimeSpan.FromMinutes(random.Next(randomMinDuration, (int)watchdogDuration.TotalMinutes));

        return (int)watchdogDuration.TotalMilliseconds;
    }
}

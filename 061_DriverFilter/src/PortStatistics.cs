/*
 * Holds twenty-eight process-wide counters, each raised by its own method through
 * Interlocked.Increment so concurrent callers don't lose counts. ReportCounters writes them all to
 * one log entry. The counters are passed to a format string resolved through StringDecoder, so the
 * placeholder indices in that string decide which number appears where.
 */
using System.Threading;

internal static class PortStatistics
{
    private static bool enabled = false;
    /// <summary>
    /// Counters start at zero and this class has no way to reset them, so they only grow for the
    /// life of the process.
    /// </summary>
    private static int counter01 = 0;
    private static int counter02 = 0;
    private static int counter03 = 0;
    private static int counter04 = 0;
    private static int counter05 = 0;
    private static int counter06 = 0;
    private static int counter07 = 0;
    private static int counter08 = 0;
    private static int counter09 = 0;
    private static int counter10 = 0;
    private static int counter11 = 0;
    private static int counter12 = 0;
    private static int counter13 = 0;
    private static int counter14 = 0;
    private static int counter15 = 0;
    private static int counter16 = 0;
    private static int counter17 = 0;
    private static int counter18 = 0;
    private static int counter19 = 0;
    private static int counter20 = 0;
    private static int counter21 = 0;
    private static int counter22 = 0;
    private static int counter23 = 0;
    private static int counter24 = 0;
    private static int counter25 = 0;
    private static int counter26 = 0;
    private static int counter27 = 0;
    private static int counter28 = 0;
    internal static void SetEnabled(bool isS) { enabled = isS; }
    /// <summary>
    /// Each counter is read on its own without a lock, so the logged values aren't one consistent
    /// snapshot when increments run at the same time; the format uses the current culture.
    /// </summary>
    internal static void ReportCounters()
    {
        // The array lists counter10 through counter28 first, at indices 0 to 18, and counter01
        // through counter09 after them at 19 to 27. Placeholder {19} is therefore counter01, and
        // reordering this array changes which value each placeholder prints.
        Logger.QuickLog(
            StringDecoder.ResolveString(-1547224450),
            string.Format(StringDecoder.ResolveString(-1547224552), new object[]
            {
                counter10, counter11, counter12, counter13, counter14, counter15, counter16,
                counter17, counter18, counter19, counter20, counter21, counter22, counter23,
                counter24, counter25, counter26, counter27, counter28,
                counter01, counter02, counter03, counter04, counter05, counter06, counter07,
                counter08, counter09
            })
        );
    }
    /// <summary>
    /// Interlocked.Increment wraps from int.MaxValue to int.MinValue instead of throwing, so a
    /// counter that overflows shows up negative in the report.
    /// </summary>
    internal static void IncrementCounter01() { Interlocked.Increment(ref counter01); }
    internal static void IncrementCounter02() { Interlocked.Increment(ref counter02); }
    internal static void IncrementCounter03() { Interlocked.Increment(ref counter03); }
    internal static void IncrementCounter04() { Interlocked.Increment(ref counter04); }
    internal static void IncrementCounter05() { Interlocked.Increment(ref counter05); }
    internal static void IncrementCounter06() { Interlocked.Increment(ref counter06); }
    internal static void IncrementCounter07() { Interlocked.Increment(ref counter07); }
    internal static void IncrementCounter08() { Interlocked.Increment(ref counter08); }
    internal static void IncrementCounter09() { Interlocked.Increment(ref counter09); }
    /// <summary>
    /// Each method touches only the field in its name; their order in the class has no effect.
    /// </summary>
    internal static void IncrementCounter28() { Interlocked.Increment(ref counter28); }
    internal static void IncrementCounter10() { Interlocked.Increment(ref counter10); }
    internal static void IncrementCounter11() { Interlocked.Increment(ref counter11); }
    internal static void IncrementCounter12() { Interlocked.Increment(ref counter12); }
    internal static void IncrementCounter13() { Interlocked.Increment(ref counter13); }
    internal static void IncrementCounter14() { Interlocked.Increment(ref counter14); }
    internal static void IncrementCounter15() { Interlocked.Increment(ref counter15); }
    internal static void IncrementCounter16() { Interlocked.Increment(ref counter16); }
    internal static void IncrementCounter17() { Interlocked.Increment(ref counter17); }
    internal static void IncrementCounter18() { Interlocked.Increment(ref counter18); }
    internal static void IncrementCounter19() { Interlocked.Increment(ref counter19); }
    internal static void IncrementCounter20() { Interlocked.Increment(ref counter20); }
    internal static void IncrementCounter21() { Interlocked.Increment(ref counter21); }
    internal static void IncrementCounter22() { Interlocked.Increment(ref counter22); }
    internal static void IncrementCounter23() { Interlocked.Increment(ref counter23); }
    internal static void IncrementCounter24() { Interlocked.Increment(ref counter24); }
    internal static void IncrementCounter25() { Interlocked.Increment(ref counter25); }
    internal static void IncrementCounter26() { Interlocked.Increment(ref counter26); }
    internal static void IncrementCounter27() { Interlocked.Increment(ref counter27); }
}

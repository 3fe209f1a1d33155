/*
 * Converts a DateTime to and from milliseconds since the Unix epoch in UTC, and multiplies a
 * TimeSpan by a whole number.
 */
using System;

public static class TimeHelpers
{
    static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long EpochMilliseconds(this DateTime t)
    {
        return (long)(t.ToUniversalTime() - Epoch).TotalMilliseconds;
    }

    public static DateTime FromEpochMillis(long millis)
    {
        // Returns local time, so a UTC value sent through both methods comes back as local.
        return Epoch.AddMilliseconds(millis).ToLocalTime();
    }

    public static TimeSpan Multiply(TimeSpan span, int times)
    {
        return TimeSpan.FromTicks(span.Ticks * times);
    }
}

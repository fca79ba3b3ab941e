/*
 * Converts between DateTime and whole seconds since the Unix epoch, and uses that conversion to
 * time the daily leaderboard reset at UTC midnight.
 */
using System;

public static class ServerDataUtils
{
    public const Int64 SecondsInOneDay = 60 * 60 * 24;
    private static DateTime EpochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static DateTime FromEpochTime(Int64 a_EpochTime)
    {
        return EpochTime.AddSeconds(a_EpochTime);
    }

    public static Int64 ToEpochTime(this DateTime a_DateTime)
    {
        return (Int64)Math.Floor((a_DateTime - EpochTime).TotalSeconds);
    }

    public static TimeSpan GetTimeLeftUntilLeaderboardReset(DateTime a_NowUTC)
    {
        // Holds the seconds elapsed since the last UTC midnight. At 06:00 UTC that is 21600,
        // leaving 86400 − 21600 = 64800 seconds; exactly at midnight a full day is returned.
        // a_NowUTC must already be UTC, because no conversion is done.
        Int64 lastDailyMidnight = ServerDataUtils.ToEpochTime(a_NowUTC) % ServerDataUtils.SecondsInOneDay;
        return TimeSpan.FromSeconds(ServerDataUtils.SecondsInOneDay - lastDailyMidnight);
    }
}

/*
 * Adds an extension that parses a Unix-seconds string into local DateTime, reporting success
 * through the returned bool.
 */
using System;
using UnityEngine;

public static class Extensions
{
    public static bool TryParseUnix(this EpgDataClass epg, string unixString, out DateTime localTime)
    {
        if (long.TryParse(unixString, out long unix))
        {
            // Convert UNIX to UTC
            DateTimeOffset utc = DateTimeOffset.FromUnixTimeSeconds(unix);

            // Convert to system's local time
            utc = utc.ToLocalTime();

            // The resulting DateTime has Kind Unspecified and holds the local clock reading.
            localTime = utc.DateTime;
            return true;
        }

        localTime = default;
        return false;
    }
}

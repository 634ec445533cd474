/*
 * Converts between a fraction of a day and a clock time, truncating to whole seconds, so the date
 * and milliseconds are dropped when converting back.
 */
using System;

public static class DayFractionConverter
{
    public static DateTime FromDayFraction(float dayFraction)
    {
        // For example, 0.5 gives 43200 seconds, which splits into 12 hours, 0 minutes and 0
        // seconds on a fixed base day.
        var hours = (int)(dayFraction * 24 * 3600) / 3600;
        var minutes = ((int)(dayFraction * 24 * 3600) - hours * 3600) / 60;
        var seconds = (int)(dayFraction * 24 * 3600) - hours * 3600 - minutes * 60;
        return new DateTime(2022, 1, 1).AddSeconds(hours * 3600 + minutes * 60 + seconds);
    }

    public static float ToDayFraction(DateTime time)
    {
        return (time.Hour * 3600 + time.Minute * 60 + time.Second) / 86400f;
    }
}

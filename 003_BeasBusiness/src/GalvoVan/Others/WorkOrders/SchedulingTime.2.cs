/*
 * Converts date-time spans and decimal minute values into whole minutes.
 */
namespace BeasBusiness.Others.WorkOrders;

public static class SchedulingTime
{
    public static long MinutesBetween(DateTime from, DateTime to)
    {
        long dayDifference = (to.Date - from.Date).Days;
        long secondDifference = (long)(to.TimeOfDay - from.TimeOfDay).TotalSeconds;
        // From 23:30 to 00:15 the next day: 86400 − 83700 = 2700 seconds, 45 minutes; partial
        // minutes truncate.
        return (dayDifference * 24 * 60 * 60 + secondDifference) / 60;
    }

    public static int RoundToMinutes(decimal minutes) => (int)Math.Round(minutes, MidpointRounding.AwayFromZero);
}

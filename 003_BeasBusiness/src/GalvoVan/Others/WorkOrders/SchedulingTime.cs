/*
 * Measures and rounds scheduling durations in whole minutes.
 */
namespace BeasBusiness.Others.WorkOrders
{
    public static class SchedulingTime
    {
        public static long MinutesBetween(DateTime from, DateTime to)
        {
            var days = (long)(to.Date - from.Date).Days;
            var seconds = (long)(to.TimeOfDay - from.TimeOfDay).TotalSeconds;
            // Division truncates toward zero: 23:30 to the next day's 00:15 gives (86400 − 83700)
            // / 60 = 45.
            return (days * 24 * 3600 + seconds) / 60;
        }

        public static int RoundToMinutes(decimal minutes) => (int)Math.Round(minutes, MidpointRounding.AwayFromZero);
    }
}

/*
 * Extension methods that compute day and week boundaries for DateTime values, plus a helper class
 * that picks the earlier or later of two values. Each end boundary is the last tick before the
 * next start, so a range from start to end is inclusive. Weeks start on Monday unless another day
 * is given.
 */
using System;

namespace Melvezo
{
    public static class DateTimeExtMethod
    {
        public static DateTime ToClockTime(this DateTime dt)
        {
            return DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
        }

        public static bool IsClockTime(this DateTime dt)
        {
            return dt.Kind == DateTimeKind.Unspecified;
        }

        public static DateTime StartOfDay(this DateTime dt)
        {
            return dt.Date;
        }

        public static DateTime EndOfDay(this DateTime dt)
        {
            return dt.Date.AddDays(1).AddTicks(-1);
        }

        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startDayOfWeek = DayOfWeek.Monday)
        {
            var startOfDay = StartOfDay(dt);
            // Adding 7 keeps delta from going negative before the modulo. For example, a Sunday
            // (0) with a Monday start (1) gives 0+7-1=6, so the date moves back six days to
            // Monday.
            int delta = (int)startOfDay.DayOfWeek + 7 - (int)startDayOfWeek;
            return startOfDay.AddDays(-(delta % 7));
        }

        public static DateTime EndOfWeek(this DateTime dt, DayOfWeek startDayOfWeek = DayOfWeek.Monday)
        {
            return StartOfWeek(dt, startDayOfWeek).AddDays(7).AddTicks(-1);
        }
    }


    public class DateTimeEx
    {
        public static DateTime Max(DateTime lhs, DateTime rhs)
        {
            return (lhs < rhs) ? rhs : lhs;
        }

        public static DateTime Min(DateTime lhs, DateTime rhs)
        {
            return (lhs < rhs) ? lhs : rhs;
        }
    }
}

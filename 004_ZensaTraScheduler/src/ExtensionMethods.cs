/*
 * Week-position helpers measure a date against the current thread culture's first day of week, and
 * an integer helper rounds a value up to a multiple.
 */
using System;
using System.Threading;
using System.Globalization;

namespace ZensaTra.Scheduler
{
    public static class ExtensionMethods
    {
        public static DateTime GetStartOfWeek(this DateTime date)
        {
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            DayOfWeek fdow = ci.DateTimeFormat.FirstDayOfWeek;
            int offset = (int)date.DayOfWeek - (int)fdow;
            // With Monday first, a Sunday gives 0 - 1 = -1, wrapped to 6, so the result is the
            // previous Monday at midnight.
            if (offset < 0) offset += 7;

            return date.AddDays(-offset).Date;
        }

        public static int RemainingDaysInWeek(this DateTime date)
        {
            CultureInfo ci = Thread.CurrentThread.CurrentCulture;
            DayOfWeek fdow = ci.DateTimeFormat.FirstDayOfWeek;
            int offset = 6 - ((int)date.DayOfWeek - (int)fdow);
            if (offset > 6) offset -= 7;
            return offset;
        }

        public static int GetNextMultiple(this int baseInt, int factor)
        {
            if (baseInt % factor == 0) return baseInt;

            // For 10 and factor 4: 10 % 4 = 2, so 10 + 2 = 12.
            return baseInt + (factor - baseInt % factor);
        }
    }
}

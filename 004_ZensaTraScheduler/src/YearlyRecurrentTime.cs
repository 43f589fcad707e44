/*
 * Yearly recurrence on one day of Month every EveryXthYear years, between StartTime and EndTime.
 * The day is a DayInMonth, either a fixed number or an nth weekday. NextStart steps through
 * candidate years from the series start, and NextEnd reuses it to find the occurrence running at a
 * moment. Both return DateTime.MinValue past the series end.
 */
using System;
using System.Linq;
using System.Xml;

namespace ZensaTra.Scheduler
{
    public class YearlyRecurrentTime : RecurrentTime
    {
        int _everyXthYear;
        public int EveryXthYear { get { return _everyXthYear; } set { _everyXthYear = value; } }

        int _month;
        public int Month { get { return _month; } set { _month = value; } }
        DayInMonth _dayInMonth;
        public DayInMonth DayInMonth { get { return _dayInMonth; } set { _dayInMonth = value; } }

        public YearlyRecurrentTime() { }

        /// <summary>
        /// The three constructors differ only in how the day is given. The first two throw
        /// ArgumentOutOfRangeException for day values that DayInMonth rejects.
        /// </summary>
        public YearlyRecurrentTime(int everyXthYear, int month, int dayOfMonth,
            DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime)
            : base(startDate, endDate, startTime, endTime)
        {
            EveryXthYear = everyXthYear;
            Month = month;
            DayInMonth = new DayInMonth(dayOfMonth);
        }

        public YearlyRecurrentTime(int everyXthYear, int month, System.DayOfWeek dow, int countOfDayInMonth,
            DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime)
            : base(startDate, endDate, startTime, endTime)
        {
            EveryXthYear = everyXthYear;
            Month = month;
            DayInMonth = new DayInMonth(dow, countOfDayInMonth);
        }

        public YearlyRecurrentTime(int everyXthYear, int month, DayInMonth dim,
            DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime)
            : base(startDate, endDate, startTime, endTime)
        {
            EveryXthYear = everyXthYear;
            Month = month;
            DayInMonth = dim;
        }

        public override DateTime NextStart(DateTime from)
        {
            // A query before the series begins is treated as the series start.
            if (from < SeriesStartDate)
                from = SeriesStartDate;
            if (from > SeriesEndDate)
                return DateTime.MinValue;

            int yearStep = from.Year - SeriesStartDate.Year;
            int nextMul = ExtensionMethods.GetNextMultiple(yearStep, EveryXthYear);

            // The first candidate is the series start year plus the offset GetNextMultiple derives
            // from the elapsed years and EveryXthYear. The day is then resolved within Month.
            DateTime year = new DateTime(SeriesStartDate.Year + nextMul, Month, 1);
            DateTime nextStart = DayInMonth.GetDate(year.Year, year.Month);
            // Advances by EveryXthYear while the candidate starts before from or lies before the
            // series start. A day missing in a given year, such as 29 February in a non-leap year,
            // returns MinValue, which falls below both bounds, so the loop moves on.
            while ((nextStart + StartTime < from || nextStart < SeriesStartDate) && year <= SeriesEndDate)
            {
                year = year.AddYears(EveryXthYear);
                nextStart = DayInMonth.GetDate(year.Year, year.Month);
            }

            // MinValue here means the loop ran past the series end without finding a valid day.
            if (nextStart == DateTime.MinValue || nextStart > SeriesEndDate)
                return DateTime.MinValue;
            else
                return nextStart + StartTime;
        }

        public override DateTime NextEnd(DateTime from)
        {
            // This is the occurrence length. An end before the start crosses midnight: 22:00–02:00
            // gives -20h + 24h = 4h. Equal times give zero.
            TimeSpan corr = EndTime - StartTime;
            if (corr.TotalHours < 0)
                corr += TimeSpan.FromHours(24);

            // Looking back by the length finds an occurrence still running at from.
            DateTime start = NextStart(from - corr);
            if (start == DateTime.MinValue)
                return DateTime.MinValue;
            // The end is placed on the start's date using CorrectedEndTime.
            DateTime end = start.Date + CorrectedEndTime;
            if (end > SeriesEndDate + CorrectedEndTime)
                return DateTime.MinValue;
            else
                return end;
        }

        public override string ToString()
        {
            return "Every " + EveryXthYear + ". Year: " + StartTime.ToString(TIME_FORMAT) + " - " + EndTime.ToString(TIME_FORMAT);
        }

        internal override void WriteXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("YearlyRecurrentTime");
            base.WriteXml(writer);
            writer.WriteAttributeString("EveryXthYear", XmlConvert.ToString(EveryXthYear));
            writer.WriteAttributeString("Month", XmlConvert.ToString(Month));
            DayInMonth.WriteXml(writer);
            writer.WriteEndElement();
        }
    }
}

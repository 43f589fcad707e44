/*
 * Daily recurrence that repeats every EveryXthDay days from SeriesStartDate, between StartTime and
 * EndTime on each such day. NextStartDate finds the next qualifying day. NextStart and NextEnd add
 * the start or corrected end time to that day. Both return DateTime.MinValue once the series is
 * over.
 */
using System;
using System.Linq;
using System.Xml;

namespace ZensaTra.Scheduler
{
    public class DailyRecurrentTime : RecurrentTime
    {
        int _everyXthDay;
        public int EveryXthDay { get { return _everyXthDay; } set { _everyXthDay = value; } }

        public DailyRecurrentTime() { }

        public DailyRecurrentTime(int everyXthDay, DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime)
            : base(startDate, endDate, startTime, endTime)
        {
            EveryXthDay = everyXthDay;
        }

        public override DateTime NextStart(DateTime from)
        {
            DateTime d = NextStartDate(from);
            if (d == DateTime.MinValue)
                return DateTime.MinValue;
            d += StartTime;
            
            // A start beyond the last day's end means the series has no further occurrence.
            if (d > SeriesEndDate + EndTime)
                return DateTime.MinValue;
            else
                return d;
        }

        public override DateTime NextEnd(DateTime from)
        {
            // This is the occurrence length. An end at or before the start means the block runs
            // past midnight, so 24 hours are added: 22:00–02:00 gives -20h + 24h = 4h.
            TimeSpan reg = (EndTime - StartTime);
            if (reg.TotalHours <= 0)
                reg += TimeSpan.FromHours(24);
            // Searching from from minus the length finds an occurrence still running at from, so
            // its end is returned rather than the next one's.
            DateTime d = NextStartDate(from - reg);
            if (d == DateTime.MinValue)
                return DateTime.MinValue;
            d += CorrectedEndTime;
            if (d > SeriesEndDate + CorrectedEndTime)
                return DateTime.MinValue;
            else
                return d;
        }

        DateTime NextStartDate(DateTime from)
        {
            // Before the first start, the series start date itself is the answer.
            if (from < SeriesStartDate + StartTime)
                return SeriesStartDate;
            else if (from > SeriesEndDate + CorrectedEndTime)
                return DateTime.MinValue;
            else
            {
                TimeSpan reg = (from - (SeriesStartDate + StartTime));
                // This counts whole days since the first start, rounded up, so a moment after the
                // start time on a qualifying day moves on to a later day.
                int daysDiff = (int)Math.Ceiling(reg.TotalDays);
                // This rounds daysDiff up to a multiple of EveryXthDay. With a first start of 1
                // Jan 08:00, EveryXthDay 3 and from 5 Jan 10:00, the gap is 4.08 days, daysDiff is
                // 5, rounded to 6, giving 7 Jan. An EveryXthDay of zero throws
                // DivideByZeroException here.
                int daysInc = (daysDiff % EveryXthDay == 0) ? daysDiff : ((daysDiff / EveryXthDay) + 1) * EveryXthDay;
                DateTime next = SeriesStartDate + TimeSpan.FromDays(daysInc);
                return next;
            }
        }

        public override string ToString()
        {
            return "Every " + EveryXthDay + ". Day: " + StartTime.ToString(TIME_FORMAT) + " - " + EndTime.ToString(TIME_FORMAT);
        }

        /// <summary>
        /// Writes a DailyRecurrentTime element with the base attributes followed by EveryXthDay.
        /// </summary>
        internal override void WriteXml(System.Xml.XmlTextWriter writer)
        {
            writer.WriteStartElement("DailyRecurrentTime");
            base.WriteXml(writer);
            writer.WriteAttributeString("EveryXthDay", XmlConvert.ToString(EveryXthDay));
            writer.WriteEndElement();
        }
    }
}

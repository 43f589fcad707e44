/*
 * Supplies the current local time as text in DateTimeFormat, which defaults to two-digit day,
 * month and year followed by 24-hour hours and minutes; an invalid format makes GetText return an
 * empty string.
 */
using System;

namespace ZensaTra.Ticker.live
{
    public class DateTimeSource : AbstractLiveSource
    {
        public string DateTimeFormat
        {
            get;
            set;
        }

        public DateTimeSource()
        {
            DateTimeFormat = "dd.MM.yy HH:mm";
        }

        public DateTimeSource(string format)
        {
            DateTimeFormat = format;
        }

        public override string GetText()
        {
            string ret = "";
            try
            {
                ret = DateTime.Now.ToString(DateTimeFormat);
            }
            catch
            {
                ret = "";
            }
            return ret;
        }
    }
}

/*
 * Describes one day within a month, either as a fixed day number or as the nth occurrence of a
 * weekday, where 5 means the last such weekday. A DayOfMonth of 0 marks the weekday form. GetDate
 * resolves either form for a given year and month. WriteXml always stores all three fields, and
 * ReadFromXml rebuilds the object through the constructor that matches them.
 */
using System;
using System.Xml;

namespace ZensaTra.Scheduler
{
    public class DayInMonth
    {
        /// <summary>
        /// Holds 1–31 in the fixed form and 0 in the weekday form.
        /// </summary>
        int _dayOfMonth;
        public int DayOfMonth { get { return _dayOfMonth; } set { _dayOfMonth = value; } }

        DayOfWeek _dow;
        public DayOfWeek DayOfWeek { get { return _dow; } set { _dow = value; } }

        int _countOfDayInMonth;
        /// <summary>
        /// Holds 1 to 5 in the weekday form, where 5 stands for the last occurrence.
        /// </summary>
        public int CountOfDayInMonth { get { return _countOfDayInMonth; } set { _countOfDayInMonth = value; } }

        /// <summary>
        /// The fixed form accepts 31 even though shorter months later yield no date for it.
        /// </summary>
        public DayInMonth(int dayOfMonth)
        {
            if (dayOfMonth < 1 || dayOfMonth > 31)
                throw new ArgumentOutOfRangeException("the numbers of the days in a month are between 1 and (max) 31", "dayOfMonth");
            DayOfMonth = dayOfMonth;
        }

        public DayInMonth(DayOfWeek dayOfWeek, int xthDOWInMonth)
        {
            if (xthDOWInMonth < 1 || xthDOWInMonth > 5)
                throw new ArgumentOutOfRangeException("argument must be within (including) 1 to 5", "xthDOWInMonth");
            DayOfMonth = 0;
            DayOfWeek = dayOfWeek;
            CountOfDayInMonth = xthDOWInMonth;
        }

        public DateTime GetDate(int year, int month)
        {
            if (DayOfMonth == 0)
            {   // is DayOfWeek?
                DateTime result = new DateTime(year, month, 1);
                // The first seven days hold exactly one day of each weekday, so this finds the
                // month's first DayOfWeek.
                for (int t = 1; t <= 7; t++)
                {
                    if (new DateTime(year, month, t).DayOfWeek == DayOfWeek)
                    {
                        result = new DateTime(year, month, t);
                    }
                }

                // Counts 1–4 add whole weeks: the third Tuesday is the first Tuesday plus 14 days.
                if (CountOfDayInMonth < 5)
                    return result.AddDays((CountOfDayInMonth - 1) * 7);
                else
                {   // last such day in month
                    // A fifth occurrence exists only if the first plus 28 days still fits the
                    // month. February 2023 has 28 days and its first Monday is the 6th; 6 + 28 >
                    // 28, so 21 days are added, giving 27 February.
                    if (result.Day + 28 > DateTime.DaysInMonth(year,month))
                        return result.AddDays(21);
                    else
                        return result.AddDays(28);
                }

            }
            else
            {   // specific date of a month in a year
                // A fixed day missing from this month, such as 31 in April, yields MinValue.
                if (DayOfMonth > DateTime.DaysInMonth(year,month))
                    return DateTime.MinValue;
                else
                    return new DateTime(year, month, DayOfMonth);
            }
        }

        internal void WriteXml(XmlTextWriter writer)
        {
            writer.WriteAttributeString("DayOfMonth", System.Xml.XmlConvert.ToString(DayOfMonth));
            writer.WriteAttributeString("DayOfWeek", DayOfWeek.ToString());
            writer.WriteAttributeString("CountDoW", System.Xml.XmlConvert.ToString(CountOfDayInMonth));
        }

        /// <summary>
        /// The reader must sit on the element holding the attributes. A positive DayOfMonth selects
        /// the fixed form and ignores the weekday attributes.
        /// </summary>
        internal static DayInMonth ReadFromXml(System.Xml.XmlTextReader reader)
        {
            int day = XmlConvert.ToInt32(reader.GetAttribute("DayOfMonth"));
            if (day > 0)
                return new DayInMonth(day);
            else
            {
                DayOfWeek dow = (DayOfWeek)Enum.Parse(typeof(DayOfWeek), reader.GetAttribute("DayOfWeek"));
                int cdim = XmlConvert.ToInt32(reader.GetAttribute("CountDoW"));
                return new DayInMonth(dow, cdim);
            }
        }
    }
}

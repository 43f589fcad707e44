/*
 * Models when a scheduled item runs. The abstract time has a daily start and end, and subclasses
 * cover a one-off date and recurring series bounded by start and end dates. Each kind computes the
 * next start or end after a given moment and returns DateTime.MinValue when there is none. A span
 * whose end is not after its start runs into the next day. WriteXml and LoadTimeFromXml map each
 * kind to an element named after it, writing times as hh:mm and dates as yyyy-MM-dd.
 */
using System;
using System.Xml;

namespace ZensaTra.Scheduler
{
	public abstract class Time
	{
		/// <summary>
		/// Custom TimeSpan format with the colon escaped as a literal, producing e.g. 08:30, which
		/// TimeSpan.Parse reads back.
		/// </summary>
		protected internal const string TIME_FORMAT = "hh\\:mm";

		public TimeSpan StartTime { get; set; }
		public TimeSpan EndTime { get; set; }
		/// <summary>
		/// The end is measured from midnight of the start's day: 16:00–08:00 gives 1.08:00, and an
		/// end equal to the start also counts as the next day.
		/// </summary>
		protected TimeSpan CorrectedEndTime { get { return EndTime > StartTime ? EndTime : EndTime + TimeSpan.FromDays( 1 ); } }

		public abstract bool IsRecurrentTime { get; }

		protected Time()
		{
		}

		protected Time( TimeSpan startTime, TimeSpan endTime )
		{
			StartTime = startTime;
			EndTime = endTime;
		}

		/// <summary>
		/// Negative when NextStart finds nothing, since MinValue minus from is below zero.
		/// </summary>
		public TimeSpan TimeSpanToNext( DateTime from )
		{
			return NextStart( from ) - from;
		}

		public abstract DateTime NextStart( DateTime from );
		public abstract DateTime NextEnd( DateTime from );
		public abstract override string ToString();

		internal virtual void WriteXml( XmlTextWriter writer )
		{
			writer.WriteAttributeString( "StartTime", StartTime.ToString( TIME_FORMAT ) );
			writer.WriteAttributeString( "EndTime", EndTime.ToString( TIME_FORMAT ) );
		}

		/// <summary>
		/// Picks the subclass from the current element's local name, so the reader must be
		/// positioned on that element; an unrecognised name returns null. A missing or malformed
		/// attribute makes the conversions throw.
		/// </summary>
		internal static Time LoadTimeFromXml( XmlTextReader reader )
		{
			Time tim = null;
			DayInMonth dayInMonth;

			switch ( reader.LocalName )
			{
				case "OneShotTime":
					tim = new OneShotTime( XmlConvert.ToDateTime( reader.GetAttribute( "Date" ), "yyyy-MM-dd" ),
						TimeSpan.Parse( reader.GetAttribute( "StartTime" ) ),
						TimeSpan.Parse( reader.GetAttribute( "EndTime" ) ) );
					break;

				case "DailyRecurrentTime":
					tim = new DailyRecurrentTime( XmlConvert.ToInt32( reader.GetAttribute( "EveryXthDay" ) ),
						XmlConvert.ToDateTime( reader.GetAttribute( "SeriesStartDate" ), "yyyy-MM-dd" ),
						XmlConvert.ToDateTime( reader.GetAttribute( "SeriesEndDate" ), "yyyy-MM-dd" ),
						TimeSpan.Parse( reader.GetAttribute( "StartTime" ) ),
						TimeSpan.Parse( reader.GetAttribute( "EndTime" ) ) );
					break;

				case "WeeklyRecurrentTime":
					tim = new WeeklyRecurrentTime( XmlConvert.ToInt32( reader.GetAttribute( "EveryXthWeek" ) ),
						XmlConvert.ToByte( reader.GetAttribute( "DayFlags" ) ),
						XmlConvert.ToDateTime( reader.GetAttribute( "SeriesStartDate" ), "yyyy-MM-dd" ),
						XmlConvert.ToDateTime( reader.GetAttribute( "SeriesEndDate" ), "yyyy-MM-dd" ),
						TimeSpan.Parse( reader.GetAttribute( "StartTime" ) ),
						TimeSpan.Parse( reader.GetAttribute( "EndTime" ) ) );
					break;

				case "MonthlyRecurrentTime":
					dayInMonth = DayInMonth.ReadFromXml( reader );
					tim = new MonthlyRecurrentTime( XmlConvert.ToInt32( reader.GetAttribute( "EveryXthMonth" ) ),
						dayInMonth,
						XmlConvert.ToDateTime( reader.GetAttribute( "SeriesStartDate" ), "yyyy-MM-dd" ),
						XmlConvert.ToDateTime( reader.GetAttribute( "SeriesEndDate" ), "yyyy-MM-dd" ),
						TimeSpan.Parse( reader.GetAttribute( "StartTime" ) ),
						TimeSpan.Parse( reader.GetAttribute( "EndTime" ) ) );
					break;

				case "YearlyRecurrentTime":
					dayInMonth = DayInMonth.ReadFromXml( reader );
					tim = new YearlyRecurrentTime( XmlConvert.ToInt32( reader.GetAttribute( "EveryXthYear" ) ),
						XmlConvert.ToInt32( reader.GetAttribute( "Month" ) ),
						dayInMonth,
						XmlConvert.ToDateTime( reader.GetAttribute( "SeriesStartDate" ), "yyyy-MM-dd" ),
						XmlConvert.ToDateTime( reader.GetAttribute( "SeriesEndDate" ), "yyyy-MM-dd" ),
						TimeSpan.Parse( reader.GetAttribute( "StartTime" ) ),
						TimeSpan.Parse( reader.GetAttribute( "EndTime" ) ) );
					break;
			}
			return tim;
		}
	}

	public class OneShotTime : Time
	{
		public DateTime Date { get; set; }
		public override bool IsRecurrentTime { get { return false; } }

		public OneShotTime()
		{
		}

		public OneShotTime( DateTime date, TimeSpan startTime, TimeSpan endTime )
			: base( startTime, endTime )
		{
			Date = date;
		}

		/// <summary>
		/// Only one occurrence exists, so any from later than Date plus StartTime yields MinValue.
		/// </summary>
		public override DateTime NextStart( DateTime from )
		{
			DateTime start = Date + StartTime;
			if ( start >= from )
				return start;
			return DateTime.MinValue;
		}

		public override DateTime NextEnd( DateTime from )
		{
			// Uses the corrected end so that an overnight slot ends on the day after Date.
			DateTime end = Date + CorrectedEndTime;
			if ( end >= from )
				return end;
			return DateTime.MinValue;
		}

		public override string ToString()
		{
			return "One Time: " + Date.ToShortDateString() + "; " + StartTime.ToString( TIME_FORMAT ) + " - " + EndTime.ToString( TIME_FORMAT );
		}

		internal override void WriteXml( XmlTextWriter writer )
		{
			writer.WriteStartElement( "OneShotTime" );
			writer.WriteAttributeString( "Date", XmlConvert.ToString( Date, "yyyy-MM-dd" ) );
			base.WriteXml( writer );
			writer.WriteEndElement();
		}
	}

	public abstract class RecurrentTime : Time
	{
		public DateTime SeriesStartDate { get; set; }
		public DateTime SeriesEndDate { get; set; }
		public override bool IsRecurrentTime { get { return true; } }

		protected RecurrentTime()
		{
		}

		protected RecurrentTime( DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime )
			: base( startTime, endTime )
		{
			SeriesStartDate = startDate;
			SeriesEndDate = endDate;
		}

		/// <summary>
		/// Writes only attributes, so the subclass must already have opened its element; series
		/// dates come before the shared start and end times.
		/// </summary>
		internal override void WriteXml( XmlTextWriter writer )
		{
			writer.WriteAttributeString( "SeriesStartDate", XmlConvert.ToString( SeriesStartDate, "yyyy-MM-dd" ) );
			writer.WriteAttributeString( "SeriesEndDate", XmlConvert.ToString( SeriesEndDate, "yyyy-MM-dd" ) );
			base.WriteXml( writer );
		}
	}

	public class MonthlyRecurrentTime : RecurrentTime
	{
		public int EveryXthMonth { get; set; }

		public DayInMonth DayInMonth { get; set; }

		public MonthlyRecurrentTime()
		{
		}

		public MonthlyRecurrentTime( int everyXthMonth, int dayOfMonth, DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime )
			: base( startDate, endDate, startTime, endTime )
		{
			EveryXthMonth = everyXthMonth;
			DayInMonth = new DayInMonth( dayOfMonth );
		}

		public MonthlyRecurrentTime( int everyXthMonth, DayOfWeek dow, int countOfDayInMonth, DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime )
			: base( startDate, endDate, startTime, endTime )
		{
			EveryXthMonth = everyXthMonth;
			DayInMonth = new DayInMonth( dow, countOfDayInMonth );
		}

		public MonthlyRecurrentTime( int everyXthMonth, DayInMonth dim, DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime )
			: base( startDate, endDate, startTime, endTime )
		{
			EveryXthMonth = everyXthMonth;
			DayInMonth = dim;
		}

		/// <summary>
		/// Clamps from into the series, then jumps to the first cycle month at or after from's
		/// month, counted from the series' first month. It then steps one cycle at a time until the
		/// chosen day starts at or after from and is not before the series start. A month without a
		/// matching day gives MinValue from GetDate, which is earlier than from, so the loop skips
		/// that month. Example: a series from 2020-01-15 on day 10 rejects January 10 and moves on
		/// one cycle.
		/// </summary>
		public override DateTime NextStart( DateTime from )
		{
			if ( from < SeriesStartDate ) // Parameter muss nicht kleiner als Serienstartpunkt sein.
				from = SeriesStartDate;

			if ( from > SeriesEndDate ) // Serienende ist schon überschritten
				return DateTime.MinValue;

			int monthDiff = ( from.Year - SeriesStartDate.Year ) * 12 + ( from.Month - SeriesStartDate.Month ); // Anzahl an Monaten zwischen Serienstart und from
			monthDiff = monthDiff.GetNextMultiple( EveryXthMonth );									// nächstes Vielfache des Serien-Monats Abstandes (EveryXthMonth)
			DateTime firstMonthInSeries = new DateTime( SeriesStartDate.Year, SeriesStartDate.Month, 1 );
			DateTime dateMonth = firstMonthInSeries.AddMonths( monthDiff );	// den nächsten Monat finden, der im Serienzyklus ansteht (EveryXthMonth; 1.Tag des Monats)
			DateTime date = this.DayInMonth.GetDate( dateMonth.Year, dateMonth.Month ); // Das Datum im jeweils nächsten Monat schon mal suchen. (Kann MinValue sein!)
			while ( ( date + StartTime < from || date < SeriesStartDate ) && dateMonth <= SeriesEndDate ) // Wenn errechnetes Datum vor parameter-Datum ist, müssen wir im nächsten Monat weitersuchen.
			{
				dateMonth = dateMonth.AddMonths( EveryXthMonth );		// Nächster Monat in Serie
				date = this.DayInMonth.GetDate( dateMonth.Year, dateMonth.Month ); // Aktualisierung der Datumssuche für den neuen Monat im Serienzyklus
			}
			// When the loop stops because the month has passed the series end, the day found there
			// also lies after the end, so both cases return MinValue.
			if ( date == DateTime.MinValue || date > SeriesEndDate )			// Wenn kein Datum gefunden wurde.
				return DateTime.MinValue;

			return date + StartTime;
		}

		/// <summary>
		/// Looks back by the slot's length so that an occurrence which began before from but has
		/// not yet ended is found. Example: 16:00–08:00 gives −8 h, corrected to 16 h; from day 2
		/// at 07:00 searches from day 1 at 15:00, finds day 1 at 16:00 and returns day 2 at 08:00.
		/// </summary>
		public override DateTime NextEnd( DateTime from )
		{
			TimeSpan diff = EndTime - StartTime;
			if ( diff.TotalHours < 0 ) // Falls ein Monatseintrag zB von 16 Uhr bis 8 Uhr des Folgetages läuft
				diff = diff + TimeSpan.FromHours( 24 ); // Dann hinzuzählen wir einen Tag

			DateTime start = NextStart( from - diff );
			if ( start == DateTime.MinValue )
				return DateTime.MinValue;

			DateTime end = start.Date + CorrectedEndTime;
			// The bound adds the corrected end so that a slot starting on the last series day may
			// still end after it.
			if ( end > SeriesEndDate + CorrectedEndTime )
				return DateTime.MinValue;

			return end;
		}

		public override string ToString()
		{
			return "Every " + EveryXthMonth + ". Month: " + StartTime.ToString( TIME_FORMAT ) + " - " + EndTime.ToString( TIME_FORMAT );
		}

		/// <summary>
		/// Series and interval attributes go out before the day-in-month data, because an XmlWriter
		/// cannot add attributes to an element once its content has been written.
		/// </summary>
		internal override void WriteXml( XmlTextWriter writer )
		{
			writer.WriteStartElement( "MonthlyRecurrentTime" );
			base.WriteXml( writer );
			writer.WriteAttributeString( "EveryXthMonth", XmlConvert.ToString( EveryXthMonth ) );
			this.DayInMonth.WriteXml( writer );
			writer.WriteEndElement();
		}
	}
}

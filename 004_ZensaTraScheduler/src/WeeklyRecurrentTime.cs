using System;
using System.Diagnostics;
using System.Xml;

namespace ZensaTra.Scheduler
{
	public class WeeklyRecurrentTime : RecurrentTime
	{
		public int EveryXthWeek { get; set; }
		public byte DaysOfWeek { get; set; }

		public WeeklyRecurrentTime()
		{
		}

		public WeeklyRecurrentTime( int everyXthWeek, byte daysOfWeek, DateTime startDate, DateTime endDate, TimeSpan startTime, TimeSpan endTime )
			: base( startDate, endDate, startTime, endTime )
		{
			EveryXthWeek = everyXthWeek;
			DaysOfWeek = daysOfWeek;
		}

		public override DateTime NextStart( DateTime from )
		{
			if ( from < SeriesStartDate ) // Parameter muss nicht kleiner als Serienstartpunkt sein.
				from = SeriesStartDate;

			if ( from > SeriesEndDate ) // Serienende ist schon überschritten
				return DateTime.MinValue;

			// Both dates are moved to the start of their week, so the difference is a whole number
			// of weeks.
			TimeSpan diffWeek = from.GetStartOfWeek() - SeriesStartDate.GetStartOfWeek(); // Wochenstartpunkt
			Debug.Assert( diffWeek.Days % 7 == 0 );

			int weekDiff = diffWeek.Days / 7; // Wochenunterschied als Zahl

			// Rounds up to the next week in the cycle. Example: every 2 weeks and 3 weeks since
			// the start gives 4.
			weekDiff = weekDiff.GetNextMultiple( EveryXthWeek );

			DateTime dateWeek = SeriesStartDate.GetStartOfWeek().AddDays( weekDiff * 7 ); // Datum des Serienstartpunkts im nächsten Zyklus (in EveryXthWeek) finden

			// The cycle week that holds from is searched only from from onward, so a time earlier
			// that day or in the week is not returned.
			if ( dateWeek <= from ) // evt. müssen wir noch in der aktuellen Woche suchen, denn die aktuelle Woche liegt VOR dem "from"-Parameter
			{
				DateTime dt = ( from.Date ); // Anfang Tag
				// The bound stays within the week of from, so the search does not run into the
				// next week.
				for ( ; dt <= ( from.AddDays( from.RemainingDaysInWeek() ) ); dt = dt.AddDays( 1 ) ) // for through rest of week but not more than one week - from could already be one day from next week and therefore the second loop is not looking through THIS (Serien-)week
				{
					if ( IsFlaggedDay( dt.DayOfWeek ) ) // Wenn aktueller Tag im Parameter-Datum TRUE ist
					{
						if ( dt + StartTime >= from && dt <= SeriesEndDate ) // And Start Date is not in future (no start date as param, but had to be over it earlier)
							return dt + StartTime;
					}
				}

				// With no match left in the current week, the search moves to the next week of the
				// cycle.
				dateWeek = dateWeek.AddDays( EveryXthWeek * 7 ); // endgültige Woche suchen. Die aktuelle Woche kann wegfallen, da die aktuelle Zeit außerhalb der Serienzeitspanne liegt (evt. sogar schon außerhalb der ganzen Serie)
			}
			DateTime day = dateWeek;
			for ( ; day < dateWeek.AddDays( 7 ) && day <= SeriesEndDate; day += TimeSpan.FromDays( 1 ) ) // Die eine Woche im Serienzyklus suchen
			{
				if ( IsFlaggedDay( day.DayOfWeek ) ) // sobald ein TRUE gefunden wird, eine Kopie vom Datum mit der Serien-Startzeit zurückgeben
				{
					return day + StartTime;
				}
			}

			return DateTime.MinValue; // wenn kein Datum gefunden wurde, geben wir ein Minimum-Datum zurück
		}

		public override DateTime NextEnd( DateTime from )
		{
			TimeSpan diff = EndTime - StartTime;
			// Here an equal start and end counts as a full 24-hour block, while the monthly
			// version uses < 0.
			if ( diff.TotalHours <= 0 ) // Falls ein Wocheneintrag zB von 16 Uhr bis 8 Uhr des Folgetages läuft
				diff += TimeSpan.FromHours( 24 ); // Dann hinzuzählen wir einen Tag

			DateTime start = NextStart( from - diff ); // Noch innerhalb der vergangenen Serie
			if ( start == DateTime.MinValue )
				return DateTime.MinValue;

			DateTime end = start.Date + CorrectedEndTime; // Corrected EndTime: wenn man zB von 16 Uhr bis 8 Uhr des Folgetages geht.
			if ( end > SeriesEndDate + CorrectedEndTime ) // Die Serie endet erst am Folgetag des letzten gültigen Datums
				return DateTime.MinValue;

			return end;
		}

		private bool IsFlaggedDay( DayOfWeek day )
		{
			// Bit n is DayOfWeek n, so Sunday is bit 0 and Saturday is bit 6. Example: Monday and
			// Wednesday give 0x0A.
			return ( ( DaysOfWeek >> (int)day ) & 0x1 ) == 0x1;
		}

		public static byte CreateFlags( params DayOfWeek[] weekDays )
		{
			int iFlags = 0;
			foreach ( DayOfWeek day in weekDays )
			{
				iFlags |= 1 << (int)day;
			}
			return (byte)iFlags;
		}

		public override string ToString()
		{
			return "Every " + EveryXthWeek + ". Week: " + StartTime.ToString( TIME_FORMAT ) + " - " + EndTime.ToString( TIME_FORMAT );
		}

		internal override void WriteXml( System.Xml.XmlTextWriter writer )
		{
			writer.WriteStartElement( "WeeklyRecurrentTime" );
			base.WriteXml( writer );
			writer.WriteAttributeString( "EveryXthWeek", XmlConvert.ToString( EveryXthWeek ) );
			writer.WriteAttributeString( "DayFlags", XmlConvert.ToString( DaysOfWeek ) );
			writer.WriteEndElement();
		}
	}
}

/*
 * Holds a named, prioritised group of entries together with the Time that decides when the group
 * runs. Each settable property raises PropertyChanged so bound views refresh. The block serialises
 * itself with its timing and each entry nested under wrapper elements.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;
namespace ZensaTra.Scheduler
{
	public class TimeBlock : INotifyPropertyChanged
	{
		private string _name;
		private Time _time;
		/// <summary>
		/// Default used by the Time-based constructor; the internal constructor overwrites it.
		/// </summary>
		private int _priority = 1;
		private bool _random = false;
		private ObservableCollection<ITimeBlockEntry> _entries;

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				_name = value;
				NotifyPropertyChanged( "Name" );
			}
		}

		public Time Timing
		{
			get
			{
				return _time;
			}
			set
			{
				_time = value;
				NotifyPropertyChanged( "Timing" );
			}
		}

		public int Priority
		{
			get
			{
				return _priority;
			}
			set
			{
				_priority = value;
				NotifyPropertyChanged( "Priority" );
			}
		}

		public bool IsRandom
		{
			get
			{
				return _random;
			}
			set
			{
				_random = value;
				NotifyPropertyChanged( "IsRandom" );
			}
		}

		public ObservableCollection<ITimeBlockEntry> Entries
		{
			get
			{
				return _entries;
			}
		}

		internal TimeBlock( string name, int priority, bool isRandom )
		{
			_name = name;
			_priority = priority;
			_random = isRandom;
			_entries = new ObservableCollection<ITimeBlockEntry>();
		}

		/// <summary>
		/// Timing goes through its setter, but no handler can be attached yet, so the event reaches
		/// no one.
		/// </summary>
		public TimeBlock( string name, Time t )
		{
			_name = name;
			_entries = new ObservableCollection<ITimeBlockEntry>();
			Timing = t;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged( string propName )
		{
			if ( PropertyChanged != null )
			{
				PropertyChanged( this, new PropertyChangedEventArgs( propName ) );
			}
		}

		/// <summary>
		/// Produces a TimeBlock element with Name, Priority and IsRandom attributes, then a Timing
		/// element wrapping the time's own element, then Entries holding each entry in collection
		/// order.
		/// </summary>
		public void WriteXml( XmlTextWriter writer )
		{
			writer.WriteStartElement( "TimeBlock" );
			writer.WriteAttributeString( "Name", Name );
			writer.WriteAttributeString( "Priority", XmlConvert.ToString( Priority ) );
			writer.WriteAttributeString( "IsRandom", XmlConvert.ToString( IsRandom ) );
			writer.WriteStartElement( "Timing" );
			Timing.WriteXml( writer );
			writer.WriteEndElement();
			writer.WriteStartElement( "Entries" );
			foreach ( ITimeBlockEntry entry in Entries )
			{
				entry.WriteXml( writer );
			}
			writer.WriteEndElement();
			writer.WriteEndElement();
		}
	}
}

/*
 * Code-behind for a list of time blocks. Template buttons edit a block in a modal dialog, remove a
 * block or an entry, reorder entries, and raise a bubbling AddEntryClicked routed event that
 * carries the block. Handlers find their data through the sender's DataContext or by walking up
 * the visual tree. A size handler gives the Folder column whatever width the other columns leave.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace ZensaTra.Scheduler
{
	/// <summary>
	/// Interaction logic for TimeBlockListView.xaml
	/// </summary>
	public partial class TimeBlockListView : UserControl
	{
		public event AddEntryEventHandler AddEntryClicked
		{
			add { AddHandler(AddEntryClickedEvent, value); }
			remove { RemoveHandler(AddEntryClickedEvent, value); }
		}

		/// <summary>
		/// Bubbles upward from this control, so any ancestor can handle it through the
		/// AddEntryClicked wrapper without holding a reference to this control.
		/// </summary>
		public static readonly RoutedEvent AddEntryClickedEvent = EventManager.RegisterRoutedEvent( "AddEntryClicked", RoutingStrategy.Bubble, typeof( AddEntryEventHandler ), typeof( TimeBlockListView ) );
		public delegate void AddEntryEventHandler( object o, AddEntryEventArgs args );

		protected void RaiseAddEntryClickedEvent( TimeBlock tb )
		{
			AddEntryEventArgs arg = new AddEntryEventArgs( AddEntryClickedEvent, tb );;
			RaiseEvent( arg );
		}

		public TimeBlockListView()
		{
			this.InitializeComponent();
		}

		/// <summary>
		/// Changes are copied back only when the dialog returns true; each setter raises
		/// PropertyChanged, so bound rows update.
		/// </summary>
		private void EditTimeBlock( object sender, RoutedEventArgs e )
		{
			Button but = sender as Button;
			if ( but != null && but.DataContext != null )
			{
				TimeBlock t = but.DataContext as TimeBlock;
				if ( t != null )
				{
					TimeBlockEditorDialog tbed = new TimeBlockEditorDialog( t );
					tbed.Owner = Window.GetWindow( this );
					if ( (bool)tbed.ShowDialog() )
					{
						t.Name = tbed.TimeBlockName;
						t.Priority = tbed.Priority;
						t.IsRandom = tbed.IsRandomTimeBlock;
						t.Timing = tbed.Time;
					}
				}
			}
		}

		/// <summary>
		/// Expects this control's DataContext to be the block collection; if either cast fails,
		/// nothing is removed.
		/// </summary>
		private void DeleteTimeBlock( object sender, RoutedEventArgs e )
		{
			ObservableCollection<TimeBlock> tbCollection = DataContext as ObservableCollection<TimeBlock>;
			TimeBlock tb = null;
			Button but = sender as Button;
			if ( but != null )
			{
				tb = but.DataContext as TimeBlock;
			}
			if ( tbCollection != null && tb != null )
			{
				tbCollection.Remove( tb );
			}
		}

		private void AddEntryClick( object sender, RoutedEventArgs e )
		{
			FrameworkElement fe = sender as FrameworkElement;
			if ( fe != null )
			{
				TimeBlock tb = fe.DataContext as TimeBlock;
				if ( tb != null )
					RaiseAddEntryClickedEvent( tb );
			}
		}

		/// <summary>
		/// The button's DataContext must be the ListView itself. A Tag of "Up" moves the selected
		/// entry one place up and any other tag moves it one place down; moves past either end are
		/// ignored.
		/// </summary>
		private void MoveEntry( object sender, RoutedEventArgs e )
		{
			Button but = sender as Button;
			ListView lv = null;
			if ( but != null )
				lv = but.DataContext as ListView;
			if ( lv != null )
			{
				ObservableCollection<ITimeBlockEntry> src = lv.ItemsSource as ObservableCollection<ITimeBlockEntry>;
				ITimeBlockEntry tbe = lv.SelectedItem as ITimeBlockEntry;
				bool up = sender is Button && ( (Button)sender ).Tag.Equals( "Up" );

				if ( lv.SelectedItem != null && tbe != null )
				{
					int idx = src.IndexOf( tbe );
					if ( up )
					{
						if ( idx > 0 )
							src.Move( idx, idx - 1 );
					}
					else
					{
						if ( idx < src.Count - 1 )
							src.Move( idx, idx + 1 );
					}
				}
			}
		}

		private void DeleteEntryHandler( object sender, RoutedEventArgs e )
		{
			ListBoxItem lbi = null;
			ListBox lb = null;

			DependencyObject d = sender as DependencyObject;

			// The first walk stops at the entry's ListBoxItem; the second continues from there, so
			// it finds the list holding that item, which also matches a ListView because ListView
			// derives from ListBox.
			while ( d != null && !( d is ListBoxItem ) )
				d = VisualTreeHelper.GetParent( d );
			if ( d != null )
				lbi = d as ListBoxItem;

			while ( d != null && !( d is ListBox ) )
				d = VisualTreeHelper.GetParent( d );
			if ( d != null )
				lb = d as ListBox;

			if ( lbi != null && lb != null )
			{
				ITimeBlockEntry entry = lbi.DataContext as ITimeBlockEntry;
				ObservableCollection<ITimeBlockEntry> src = lb.ItemsSource as ObservableCollection<ITimeBlockEntry>;
				if ( entry != null && src != null )
					src.Remove( entry );
			}
		}

		/// <summary>
		/// Example: a list 500 wide whose other columns are 100 and 150 wide counts 254, so Folder
		/// gets 500 − 254 − 2 = 244; a negative result is clamped to 0.
		/// </summary>
		private void ListViewSizeChanged( object sender, SizeChangedEventArgs e )
		{
			ListView lv = sender as ListView;
			GridView gv = lv.View as GridView;

			double width = 0;
			int iFolder = -1;
			for ( int i = 0; i < gv.Columns.Count; i++ )
			{
				if ( object.Equals( gv.Columns[i].Header, "Folder" ) )
					iFolder = i;
				else
					width += gv.Columns[i].ActualWidth + 2;
			}

			double newWidth = lv.ActualWidth - width - 2;
			gv.Columns[iFolder].Width = newWidth > 0 ? newWidth : 0;
		}
	}
}

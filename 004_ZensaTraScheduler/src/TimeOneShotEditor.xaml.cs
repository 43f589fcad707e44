using System;
using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.Scheduler
{
	/// <summary>
	/// Interaktionslogik für TimeOneShotEditor.xaml
	/// </summary>
	public partial class TimeOneShotEditor : UserControl
	{
		public OneShotTime OneShotTime
		{
			get
			{
				// Null once the user has cleared the date; the constructor preselects today so a
				// value is present at first.
				return datePicker.SelectedDate.HasValue ? new OneShotTime( datePicker.SelectedDate.Value, timeStart.Time, timeEnd.Time ) : null;
			}
			set
			{
				// value must not be null.
				datePicker.SelectedDate = value.Date;
				timeStart.Time = value.StartTime;
				timeEnd.Time = value.EndTime;
			}
		}

		public TimeOneShotEditor()
		{
			this.InitializeComponent();

			datePicker.SelectedDate = DateTime.Today;
		}
	}
}

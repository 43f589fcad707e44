/*
 * Edits one schedule time pattern in a WPF control. The selected tab's Tag string chooses one-shot
 * ("Off"), daily, weekly, monthly or yearly. The Time getter builds the matching Time object from
 * the shared date pickers, the start and end time editors and that tab's own controls, and the
 * setter loads an existing Time back into them and selects its tab. CheckSanity reports missing or
 * reversed dates, an empty weekday set or an impossible yearly day. It decides which dates to
 * require from whether TabChangedHandler left the end picker enabled, which it does for every tab
 * but the one-shot tab.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZensaTra.Scheduler
{
    /// <summary>
    /// Interaction logic for TimeEditorControl.xaml
    /// </summary>
    public partial class TimeEditorControl : UserControl
    {

        /// <summary>
        /// Each read builds a new Time from the current control values. The casts unwrap nullable
        /// SelectedDate values, so reading while a required date is empty throws
        /// InvalidOperationException; CheckSanity catches that case first.
        /// </summary>
        public Time Time
        {
            get
            {
                var item = tabPatterns.SelectedItem as TabItem;
                var type = item.Tag as string;
                Time toRet = null;

                // There is no default case, so a tab whose Tag matches none of these strings makes
                // the getter return null.
                switch ((string)type)
                {
                    case "Off":
                        // A one-shot time uses only the start date; the end picker is ignored,
                        // matching its disabled state on this tab.
                        toRet = new OneShotTime((DateTime)dateStart.SelectedDate, timeStart.Time, timeEnd.Time);
                        break;
                    case "Daily":
                        toRet = new DailyRecurrentTime(nudEveryDay.Value,
                            (DateTime)dateStart.SelectedDate,
                            (DateTime)dateEnd.SelectedDate,
                            timeStart.Time,
                            timeEnd.Time);
                        break;
                    case "Weekly":
                        // Weekdays are packed into a byte with Sunday as bit 0 through Saturday as
                        // bit 6, the same order as DayOfWeek values; Monday plus Wednesday gives 2
                        // | 8 = 10. The setter decodes the same bits.
                        byte dow = 0;
                        if(cbWeeklySun.IsChecked == true) dow |= 1;
                        if(cbWeeklyMon.IsChecked == true) dow |= 2;
                        if(cbWeeklyTue.IsChecked == true) dow |= 4;
                        if(cbWeeklyWed.IsChecked == true) dow |= 8;
                        if(cbWeeklyThu.IsChecked == true) dow |= 16;
                        if(cbWeeklyFri.IsChecked == true) dow |= 32;
                        if(cbWeeklySat.IsChecked == true) dow |= 64;

                        toRet = new WeeklyRecurrentTime(nudEveryWeek.Value,
                            dow,
                            (DateTime)dateStart.SelectedDate,
                            (DateTime)dateEnd.SelectedDate,
                            timeStart.Time,
                            timeEnd.Time);
                        break;
                    case "Monthly":
                        // The radio button chooses between a fixed day number and the Nth weekday
                        // of the month.
                        if (rbMonthlyDay.IsChecked == true)
                        {
                            toRet = new MonthlyRecurrentTime(nudEveryMonth.Value,
                                nudMonthlyDay.Value,
                                (DateTime)dateStart.SelectedDate,
                                (DateTime)dateEnd.SelectedDate,
                                timeStart.Time,
                                timeEnd.Time);
                        }
                        else
                        {
                            // The combo box items must be boxed DayOfWeek values for this unboxing
                            // cast; with nothing selected it throws NullReferenceException.
                            var dow2 = (DayOfWeek)cbMonthlyDow.SelectedItem;
                            // The ordinal is 1-based: list index 0 becomes 1, and the setter
                            // subtracts 1 again when loading.
                            var which = (cbMonthlyWhich.SelectedIndex + 1);
                            toRet = new MonthlyRecurrentTime(nudEveryMonth.Value,
                                dow2,
                                which,
                                (DateTime)dateStart.SelectedDate,
                                (DateTime)dateEnd.SelectedDate,
                                timeStart.Time,
                                timeEnd.Time);
                        }
                        break;
                    case "Yearly":
                        // List index 0 maps to month 1, so the month list must run in calendar
                        // order.
                        int month = cbYearlyMonth.SelectedIndex + 1;
                        if (rbYearlyDay.IsChecked == true)
                        {
                            toRet = new YearlyRecurrentTime(nudEveryYear.Value,
                                month,
                                nudYearlyDay.Value,
                                (DateTime)dateStart.SelectedDate,
                                (DateTime)dateEnd.SelectedDate,
                                timeStart.Time,
                                timeEnd.Time);
                        }
                        else
                        {
                            var dow3 = (DayOfWeek)cbYearlyDow.SelectedItem;
                            var which = (cbYearlyWhich.SelectedIndex + 1);
                            toRet = new YearlyRecurrentTime(nudEveryYear.Value,
                                month,
                                dow3,
                                which,
                                (DateTime)dateStart.SelectedDate,
                                (DateTime)dateEnd.SelectedDate,
                                timeStart.Time,
                                timeEnd.Time);
                        }
                        break;
                }

                return toRet;
            }
            set
            {
                timeStart.Time = value.StartTime;
                timeEnd.Time = value.EndTime;
                // A one-shot value matches none of the branches below, so only its tab is selected
                // here; its date is loaded at the end.
                if (value is OneShotTime)
                {
                    tabPatterns.SelectedItem = tIOff;
                }
                if (value is DailyRecurrentTime)
                {
                    nudEveryDay.Value = ((DailyRecurrentTime)value).EveryXthDay;
                    tabPatterns.SelectedItem = tIDaily;
                }
                else if (value is WeeklyRecurrentTime)
                {
                    WeeklyRecurrentTime wrt = (WeeklyRecurrentTime)value;
                    nudEveryWeek.Value = wrt.EveryXthWeek;
                    cbWeeklySun.IsChecked = ((wrt.DaysOfWeek & 1) > 0);
                    cbWeeklyMon.IsChecked = ((wrt.DaysOfWeek & 2) > 0);
                    cbWeeklyTue.IsChecked = ((wrt.DaysOfWeek & 4) > 0);
                    cbWeeklyWed.IsChecked = ((wrt.DaysOfWeek & 8) > 0);
                    cbWeeklyThu.IsChecked = ((wrt.DaysOfWeek & 16) > 0);
                    cbWeeklyFri.IsChecked = ((wrt.DaysOfWeek & 32) > 0);
                    cbWeeklySat.IsChecked = ((wrt.DaysOfWeek & 64) > 0);
                    tabPatterns.SelectedItem = tIWeekly;
                }
                else if (value is MonthlyRecurrentTime)
                {
                    MonthlyRecurrentTime mrt = (MonthlyRecurrentTime)value;
                    nudEveryMonth.Value = mrt.EveryXthMonth;
                    // A positive DayOfMonth marks the fixed-day form. Otherwise the value is shown
                    // in weekday-ordinal form from its CountOfDayInMonth and DayOfWeek.
                    if (mrt.DayInMonth.DayOfMonth > 0)
                    {
                        rbMonthlyDay.IsChecked = true;
                        nudMonthlyDay.Value = mrt.DayInMonth.DayOfMonth;
                    }
                    else
                    {
                        rbMonthlyDow.IsChecked = true;
                        cbMonthlyWhich.SelectedIndex = mrt.DayInMonth.CountOfDayInMonth - 1;
                        cbMonthlyDow.SelectedItem = mrt.DayInMonth.DayOfWeek;
                    }
                    tabPatterns.SelectedItem = tIMonthly;
                }
                else if (value is YearlyRecurrentTime)
                {
                    YearlyRecurrentTime yrt = (YearlyRecurrentTime)value;
                    nudEveryYear.Value = yrt.EveryXthYear;
                    cbYearlyMonth.SelectedIndex = yrt.Month - 1;
                    if (yrt.DayInMonth.DayOfMonth > 0)
                    {
                        rbYearlyDay.IsChecked = true;
                        nudYearlyDay.Value = yrt.DayInMonth.DayOfMonth;
                    }
                    else
                    {
                        rbYearlyDow.IsChecked = true;
                        cbYearlyWhich.SelectedIndex = yrt.DayInMonth.CountOfDayInMonth - 1;
                        cbYearlyDow.SelectedItem = yrt.DayInMonth.DayOfWeek;
                    }
                    tabPatterns.SelectedItem = tIYearly;
                }
                // Recurrent values fill both series dates. Any other value is cast to OneShotTime
                // and only the start picker is set, leaving the end picker at its previous date.
                if (value.IsRecurrentTime)
                {
                    dateStart.SelectedDate = ((RecurrentTime)value).SeriesStartDate;
                    dateEnd.SelectedDate = ((RecurrentTime)value).SeriesEndDate;
                }
                else
                {
                    dateStart.SelectedDate = ((OneShotTime)value).Date;
                }
            }
        }

        public TimeEditorControl()
        {
            InitializeComponent();
            dateStart.DisplayDate = DateTime.Now.Date;
            dateStart.SelectedDate = dateStart.DisplayDate;
            // The end date defaults to a fixed date far in the future, while DisplayDate keeps the
            // end calendar opening on today's month.
            dateEnd.SelectedDate = new DateTime(2199, 12, 31);
            dateEnd.DisplayDate = DateTime.Now.Date;
        }

        /// <summary>
        /// Returns null when the input is usable, otherwise the message of the first failed check.
        /// Date checks run before pattern checks, so at most one message comes back.
        /// </summary>
        public string CheckSanity()
        {
            string toRet = null;

            var item = tabPatterns.SelectedItem as TabItem;
            var type = item.Tag as string;

            // A disabled end picker means the one-shot tab is active (see TabChangedHandler), so
            // only a start date is required.
            if (!dateEnd.IsEnabled)
            {
                if (!dateStart.SelectedDate.HasValue)
                {
                    toRet = "You have to select a start date";
                    return toRet;
                }
            }
            else
            {
                if (!(dateStart.SelectedDate.HasValue && dateEnd.SelectedDate.HasValue))
                {
                    toRet = "You have to select a start and end date";
                    return toRet;
                }

                // Both dates have values by now; equal dates pass.
                if (dateEnd.SelectedDate < dateStart.SelectedDate)
                {
                    toRet = "End date must be same or later than start date";
                    return toRet;
                }
            }

            // Only the weekly and yearly patterns get extra checks, so daily and monthly input
            // passes once the dates are valid.
            switch ((string)type)
            {

                case "Weekly":
                    if (!(cbWeeklyMon.IsChecked == true ||
                        cbWeeklyTue.IsChecked == true ||
                        cbWeeklyWed.IsChecked == true ||
                        cbWeeklyThu.IsChecked == true ||
                        cbWeeklyFri.IsChecked == true ||
                        cbWeeklySat.IsChecked == true ||
                        cbWeeklySun.IsChecked == true))
                    {
                        toRet = "There must be at least one day of week selected.";
                    }
                    break;
                case "Yearly":
                    int month = cbYearlyMonth.SelectedIndex + 1;
                    int day = nudYearlyDay.Value;
                    // Only the fixed-day yearly form is checked. February allows up to 29 because
                    // leap years have that day, and 30-day months reject 31, so April 31 fails
                    // while February 29 passes.
                    if (rbYearlyDay.IsChecked == true &&
                        ((day > 29 && month == 2) ||
                        (day > 30 && (month == 4 || month == 6 || month == 9 || month == 11))))
                    {
                        toRet = "There won't be ever that month with that number of days";
                    }

                    break;
            }

            return toRet;
        }

        #region Event Handlers
        private void TabChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            // Only the first newly selected item is inspected. The off tab disables the end picker
            // and every other tab enables it, and CheckSanity reads that state.
            if (e.AddedItems[0] == tIOff)
            {
                dateEnd.IsEnabled = false;
            }
            else
            {
                dateEnd.IsEnabled = true;
            }
        }
        #endregion
    }
}

/*
 * Bound to a ListView, this returns the width left for the column headed "Folder": the list's
 * ActualWidth minus the widths of every other column in its GridView. It converts one way only.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Controls;

namespace ZensaTra.Scheduler.helper
{
    class GridColumnWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ListView list = value as ListView;
            GridView grid = list.View as GridView;
            double usedSpace = 0;
            for (int t = 0; t < grid.Columns.Count; t++)
            {
                // A column with automatic width reports NaN, which makes the result NaN.
                if (grid.Columns[t].Header.ToString() != "Folder")
                    usedSpace += grid.Columns[t].Width;
            }
            return list.ActualWidth - usedSpace;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

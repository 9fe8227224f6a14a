/*
 * A binding converter that maps a bool to DataGrid header visibility: true shows both row and
 * column headers, and false shows column headers only.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DesktopApp.Helpers
    {
    [ValueConversion(typeof(bool), typeof(DataGridHeadersVisibility))]
    public class VisibleColumnName : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
            if((bool)value)
                {
                return DataGridHeadersVisibility.All;
                }
            return DataGridHeadersVisibility.Column;
            }
        /// <summary>
        /// ConvertBack returns Column whatever the value.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            return DataGridHeadersVisibility.Column;
            }
        }
    }

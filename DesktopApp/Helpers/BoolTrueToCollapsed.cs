/*
 * A WPF binding converter that turns a bool into Visibility: true collapses the element and frees
 * its layout space, and false shows it.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DesktopApp.Helpers
    {
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolTrueToCollapsed : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
            return ((bool)value == true ? Visibility.Collapsed : Visibility.Visible);
            }
        /// <summary>
        /// ConvertBack returns Collapsed whatever value it receives.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            return Visibility.Collapsed;
            }
        }
    }

/*
 * A binding converter that inverts a bool for one-way use. ConvertBack always returns true.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace DesktopApp.Helpers
    {
    /// <summary>
    /// 布尔值取反
    /// </summary>
    [ValueConversion(typeof(bool), typeof(bool))]
    public class BoolTrueToFalse : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
            // The unboxing cast requires a bool, so null or another type throws.
            return !((bool)value);
            }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            return true;
            }
        }
    }

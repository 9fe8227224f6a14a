/*
 * A WPF binding converter that turns a bool into Visibility: true shows the element and false
 * hides it while keeping its layout space. ConvertBack returns Hidden whatever it is given.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DesktopApp.Helpers
    {
    /// <summary>
    /// false时隐藏
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolFalseToHidden : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
            // The unboxing cast needs a bool, so a null or non-bool value throws.
            return ((bool)value == true ? Visibility.Visible : Visibility.Hidden);
            }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            return Visibility.Hidden;
            }
        }
    }

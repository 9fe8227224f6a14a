/*
 * Binds a control's boolean state to an ApplicationTheme. Convert reports whether the value equals
 * the theme named by the string parameter, and ConvertBack turns that parameter into the theme to
 * store.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Wpf.Ui.Appearance;

namespace DesktopApp.Helpers
    {
    /// <summary>
    /// Converts an application theme value to a boolean by comparing it with the theme named in the parameter.
    /// </summary>
    internal class EnumToBooleanConverter : IValueConverter
        {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
            if (parameter is not string enumString)
                {
                throw new ArgumentException("ExceptionEnumToBooleanConverterParameterMustBeAnEnumName");
                }

            // IsDefined rejects values that are not named ApplicationTheme members, so an
            // undefined numeric theme throws here.
            if (!Enum.IsDefined(typeof(ApplicationTheme), value))
                {
                throw new ArgumentException("ExceptionEnumToBooleanConverterValueMustBeAnEnum");
                }

            // Parse throws if the parameter names no theme. With parameter "Dark" and value
            // ApplicationTheme.Dark, the boxed values are equal and the result is true.
            return Enum.Parse(typeof(ApplicationTheme), enumString).Equals(value);
            }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            if (parameter is not string enumString)
                {
                throw new ArgumentException("ExceptionEnumToBooleanConverterParameterMustBeAnEnumName");
                }

            // The incoming bool is ignored, and the theme named by the parameter is returned.
            return Enum.Parse(typeof(ApplicationTheme), enumString);
            }
        }
    }

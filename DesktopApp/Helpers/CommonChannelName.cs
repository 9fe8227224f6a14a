/*
 * A binding converter that removes the channel labels CH1 through CH32 from a value's text,
 * leaving the name the channels share.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace DesktopApp.Helpers
    {
    [ValueConversion(typeof(string), typeof(string))]
    public class CommonChannelName : IValueConverter
        {
        /// <summary>
        /// 将CH1转为不带CH的公共名
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
            // A null value throws here, before the empty check below is reached.
            string displayValue = value.ToString();
            if (!string.IsNullOrEmpty(displayValue))
                {
                // The loop counts down so that longer labels go before their prefixes. For "CH12
                // Volt", counting up would remove "CH1" first and leave "2 Volt", while counting
                // down removes "CH12" whole and leaves " Volt".
                for (int i = 32; i >= 1; i--)
                    {
                    string channel = $"CH{i}";
                    if (displayValue.Contains(channel))
                        {
                        displayValue = displayValue.Replace(channel, "");
                        }
                    }
                }
            else
                {
                displayValue = string.Empty;
                }
            return displayValue;
            }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            return Visibility.Hidden;
            }
        }
    }

/*
 * A binding converter that reports whether a TreeViewItem is the last container of the items
 * control that generated it, such as a TreeView or a parent TreeViewItem.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace DesktopApp.Helpers
    {
    /// <summary>
    /// 判断TreeViewItem是否为最后一项
    /// </summary>
    [ValueConversion(typeof(TreeViewItem), typeof(bool))]
    public class TreeViewLineConverter : IValueConverter
        {
        public object Convert(Object value, Type targetType, object parameter, CultureInfo culture)
            {
            TreeViewItem item = (TreeViewItem)value;
            ItemsControl itemsControl = ItemsControl.ItemsControlFromItemContainer(item);
            // IndexFromContainer gives the item's position, so with three children only index 2
            // equals Count - 1 and yields true.
            return itemsControl.ItemContainerGenerator.IndexFromContainer(item) == itemsControl.Items.Count - 1;
            }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
            return false;
            }
        }
    }

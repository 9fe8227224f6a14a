using System.Windows;
using System.Windows.Media;

namespace DesktopApp.Services
{
    public static class UIHelper
    {
        /// <summary>
        /// The element itself or its nearest visual parent of type T; null when there is none.
        /// </summary>
        public static T? FindVisualParent<T>(DependencyObject? child) where T : DependencyObject
        {
            while (child != null && child is not T)
            {
                child = VisualTreeHelper.GetParent(child);
            }
            return child as T;
        }
    }
}

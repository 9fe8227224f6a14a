/*
 * Hosts a monitor view bound to the TabProChartViewModel passed in, loading the XAML before it
 * sets that view model as the DataContext.
 */
using DesktopApp.ViewModels.UserControls;
using System.Windows;
using System.Windows.Controls;

namespace DesktopApp.Views.UserControls.MonitorControls
{
    /// <summary>
    /// RICUAMonitor.xaml 的互動邏輯
    /// </summary>
    public partial class RICUAMonitor : UserControl
    {
        private bool _isInitialized = false;
        public RICUAMonitor(TabProChartViewModel ViewModel)
        {
            if (!_isInitialized)
            {
                // 操作
                InitializeComponent();
                base.DataContext = ViewModel;
                _isInitialized = true;
            }
        }
    }
}

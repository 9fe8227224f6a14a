/*
 * Hosts a monitor view bound to the TabProChartViewModel passed in; the XAML is loaded first, and
 * then that view model becomes the DataContext.
 */
using DesktopApp.ViewModels.UserControls;
using System.Windows.Controls;

namespace DesktopApp.Views.UserControls.MonitorControls
{
    /// <summary>
    /// QPM1Monitor.xaml 的互動邏輯
    /// </summary>
    public partial class QPM1Monitor : UserControl
    {
        private bool _isInitialized = false;
        public QPM1Monitor(TabProChartViewModel ViewModel)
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

/*
 * Hosts a numeric input panel for one ItemCommonInfo. It builds a TenKeyViewModel for the item and
 * forwards each input box event, with its event arguments, to a matching view model command.
 */
using DesktopApp.ViewModels.UserControls;
using TalvilioDBase;
using System.Windows;
using System.Windows.Controls;

namespace DesktopApp.Views.UserControls
{
    /// <summary>
    /// TenKey.xaml 的互動邏輯
    /// </summary>
    public partial class TenKey : UserControl
    {
        private bool _isInitialized = false;
        public TenKeyViewModel? ViewModel => (TenKeyViewModel?)base.DataContext;
        public TenKey(ItemCommonInfo item)
        {
            // DataContext is set before InitializeComponent, so bindings already find the view
            // model while the XAML loads.
            if (!_isInitialized)
            {
				// 設定item
				base.DataContext = new TenKeyViewModel(item);
                // 操作
                this.InitializeComponent();
                _isInitialized = true;
            }
        }

        /// <summary>
        /// These handlers rely on DataContext staying a TenKeyViewModel. The hex and time boxes
        /// send text input to their own commands instead of TextInputCommand.
        /// </summary>
        private void Box_Loaded(object sender, RoutedEventArgs e) => ViewModel!.LoadedCommand.Execute(e);
        private void Box_TextChanged(object sender, TextChangedEventArgs e) => ViewModel!.TextChangeCommand.Execute(e);
        private void Box_MouseClick(object sender, System.Windows.Input.MouseButtonEventArgs e) => ViewModel!.MouseClickCommand.Execute(e);
        private void Box_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) => ViewModel!.TextInputCommand.Execute(e);
        private void Hex_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) => ViewModel!.TextInputHexCommand.Execute(e);
        private void Time_TextInput(object sender, System.Windows.Input.TextCompositionEventArgs e) => ViewModel!.TextInputTimeCommand.Execute(e);
    }
}

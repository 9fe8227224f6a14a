/*
 * Code-behind for the firmware update window. Window closing is forwarded to the view model's
 * ClosingCommand with the cancel arguments. The rewrite button shows a content dialog inside
 * fw_dialog_host. Its primary button stays disabled until the number typed into its password box
 * equals the active device's PrsCheck value. Closing that dialog is passed on to
 * DialogClosingCommand.
 */
using DesktopApp.Contracts.Services;
using DesktopApp.Services;
using DesktopApp.ViewModels.Windows;
using TalvilioDBase;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Wpf.Ui.Controls;

namespace DesktopApp.Views.Windows;

/// <summary>
/// Interaction logic for FirmwareUpdate.xaml
/// </summary>
public partial class FirmwareUpdate
{
    private bool _isInitialized = false;
    private readonly IDeviceManagerService _deviceManagerService;
    public FirmwareUpdateViewModel ViewModel { get => (FirmwareUpdateViewModel)this.DataContext; }

    public FirmwareUpdate(IDeviceManagerService deviceManagerService)
    {
        if (!_isInitialized)
        {
            InitializeComponent();
            DataContext = new FirmwareUpdateViewModel();
            // Passing the CancelEventArgs lets the view model set Cancel and keep the window open.
            Closing += (s, e) => ViewModel.ClosingCommand.Execute(e);
            _deviceManagerService = deviceManagerService;
            _isInitialized = true;
        }

    }
   
     private void txt_prs_PreviewTextInput(object sender, TextCompositionEventArgs e)
    {
        if (sender is System.Windows.Controls.TextBox tb)
        {
            // Only digits, '-' and '.' are accepted; any other typed text is rejected.
            if (Regex.IsMatch(e.Text, @"^-?[0-9]*(?:\.[0-9]*)?$"))
            {
                // Once the box already holds 4 characters, more typed input is blocked, so typing
                // stops at 4 characters. For example, "123" still accepts a fourth digit, but
                // "1234" accepts none.
                if (tb.Text.Length > 3)
                    e.Handled = true;
            }
            else
                e.Handled = true;
        }
    }

    /// <summary>
    /// A unit left in boot mode is rewritten only after the PRS number is typed into the dialog.
    /// </summary>
    private async void btn_rewrite_Click(object sender, RoutedEventArgs e)
    {
        (fw_dialog.Parent as Panel)?.Children.Remove(fw_dialog);
        // The dialog is first detached from the panel it was declared in, because an element can
        // have only one parent. It is then made visible and shown through fw_dialog_host.
        fw_dialog.Visibility = Visibility.Visible;
        fw_dialog.DialogHost = fw_dialog_host;
        await fw_dialog.ShowAsync();
    }

    /// <summary>
    /// The closing arguments reach the view model, which can act on them before the dialog closes.
    /// </summary>
    private void fw_dialog_Closing(Wpf.Ui.Controls.ContentDialog sender, ContentDialogClosingEventArgs args) => ViewModel.DialogClosingCommand.Execute(args);

    private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (sender is Wpf.Ui.Controls.PasswordBox txt)
        {
            int prs = 0;
            // For example, if PrsCheck is 1234, typing "1234" enables the primary button. Typing
            // "123" or "12a" disables it.
            if (int.TryParse(txt.Password, out prs))
                fw_dialog.IsPrimaryButtonEnabled = (prs == ViewModel.ActiveDevice.Firmware.PrsCheck);
            else
                fw_dialog.IsPrimaryButtonEnabled = false;
        }
    }
}

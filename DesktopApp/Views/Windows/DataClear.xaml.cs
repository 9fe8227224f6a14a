/*
 * Code-behind for a window listing clear details, each row with its own button. A click takes the
 * ClearDetail bound to that button's row and stamps it with an instrument number read from the
 * view model's DevFlag text. It then closes this window, hands the main window's dialog presenter
 * to the device manager service, and starts DataClearCommand with the detail.
 */
using DesktopApp.Contracts.Services;
using DesktopApp.ViewModels.Pages;
using DesktopApp.ViewModels.Windows;
using TalvilioDBase;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DesktopApp.Views.Windows;

/// <summary>
/// Interaction logic for DataClear.xaml
/// </summary>
public partial class DataClear
{
    private bool _isInitialized = false;
    private readonly IDeviceManagerService _deviceManagerService;
    public DataClearViewModel ViewModel{ get => (DataClearViewModel)this.DataContext;}

    public DataClear(IDeviceManagerService deviceManagerService)
    {
        if (!_isInitialized)
        {
            InitializeComponent();
            DataContext = new DataClearViewModel();
            _deviceManagerService = deviceManagerService;
            _isInitialized = true;
        }
    }

    private void Clear_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is DataClearViewModel VM)
        {
            if (e.Source is Wpf.Ui.Controls.Button button)
            {
                if (button.DataContext is ClearDetail clearDetail)
                {
                    Debug.WriteLine(VM.DevFlag.Content);
                    ushort i = 0;
                    // Only numeric characters are kept, so "Dev 12" becomes "12" and then 12. If
                    // there are no digits, or the value does not fit a ushort (above 65535),
                    // TryParse fails and leaves i at 0.
                    ushort.TryParse(new string(VM.DevFlag.Content.Where(char.IsNumber).ToArray()),
                        out i);
                    clearDetail.Instrument = i;
                    
                    // The window closes before the command runs, which is why the command's
                    // dialogs go to the main window's presenter.
                    this.Close();

                    ContentPresenter RootContentDialogPresenter = Application.Current.MainWindow.FindName("RootContentDialogPresenter") as ContentPresenter;
                    if (RootContentDialogPresenter != null)
                    {
                        _deviceManagerService.SetContentPresenter(RootContentDialogPresenter);
                        // The returned task is not awaited, so this handler ends while the clear
                        // is still running.
                        VM.DataClearCommand.ExecuteAsync(clearDetail);
                    }
                }
            }
        }
    }
}

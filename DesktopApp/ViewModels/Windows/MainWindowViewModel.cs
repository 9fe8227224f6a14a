/*
 * Supplies the main window's bindings: the title, two top navigation items and a footer settings
 * item, each tied to the page type it opens. The print-screen command only raises IsPrintScreen
 * when the active device's supported actions allow screen copy. With no active device, or with no
 * action set, the request is dropped.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopApp.Contracts.Services;
using DesktopApp.Views.Pages;
using Wpf.Ui.Controls;

namespace DesktopApp.ViewModels.Windows;

/// <summary>
/// The main window's title, its navigation items and the screen copy request.
/// </summary>
public partial class MainWindowViewModel : ObservableObject
{
    private readonly IDeviceManagerService _deviceManagerService;

    [ObservableProperty] private string _applicationTitle = "RIOx01M";

    [ObservableProperty] private ObservableCollection<object> _menuItems =
    [
        new NavigationViewItem { Content = Properties.Resources.Menu_Dashboard, Icon = new SymbolIcon { Symbol = SymbolRegular.Home24 }, TargetPageType = typeof(DashboardPage) },
        new NavigationViewItem { Content = Properties.Resources.Menu_Data, Icon = new SymbolIcon { Symbol = SymbolRegular.DataHistogram24 }, TargetPageType = typeof(DataPage) },
    ];

    [ObservableProperty] private ObservableCollection<object> _footerMenuItems =
    [
        new NavigationViewItem { Content = Properties.Resources.Menu_Settings, Icon = new SymbolIcon { Symbol = SymbolRegular.Settings24 }, TargetPageType = typeof(SettingsPage) },
    ];

    /// <summary>
    /// True asks MainWindow to save a picture of itself; it sets the flag back to false.
    /// </summary>
    [ObservableProperty] private bool _isPrintScreen;

    public MainWindowViewModel(IDeviceManagerService deviceManagerService)
    {
        _deviceManagerService = deviceManagerService;
    }

    [RelayCommand]
    private void PrintScreen()
    {
        // The null-conditional chain ending in == true treats a missing device, a missing Action
        // and a false flag alike, so each of them skips the copy.
        if (_deviceManagerService.GetActiveDevice()?.Action?.CopyOnScreen == true)
        {
            // The flag is only ever set to true here; the window clears it after saving.
            IsPrintScreen = true;
        }
    }
}

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopApp.Contracts.Services;
using DesktopApp.Models;
using DesktopApp.Views.Pages;
using Wpf.Ui;

namespace DesktopApp.ViewModels.Pages;

/// <summary>
/// The models the program knows; each is switched on with IsAvailable, and choosing one opens the
/// data page on it.
/// </summary>
public partial class DashboardViewModel : ObservableObject
{
    private readonly IDeviceManagerService _deviceManagerService;
    private readonly INavigationService _navigationService;

    public IEnumerable<Device> Devices { get; }

    public DashboardViewModel(IDeviceManagerService deviceManagerService, INavigationService navigationService)
    {
        _deviceManagerService = deviceManagerService;
        _navigationService = navigationService;
        Devices = deviceManagerService.GetDevices();
    }

    [RelayCommand]
    private void OpenDevice(Device device)
    {
        _deviceManagerService.ChangeActiveDevice(device);
        _navigationService.Navigate(typeof(DataPage));
    }
}

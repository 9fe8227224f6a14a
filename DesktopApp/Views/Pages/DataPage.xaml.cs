/*
 * Page code-behind that receives its view model and the device manager service through the
 * constructor. It sets itself as data context before InitializeComponent, so markup bindings reach
 * the view model through ViewModel.
 */
using DesktopApp.Contracts.Services;
using DesktopApp.ViewModels.UserControls;
using DesktopApp.Views.UserControls;
using Wpf.Ui.Abstractions.Controls;

namespace DesktopApp.Views.Pages;

public partial class DataPage : INavigableView<DataViewModel>
{
    public DataViewModel ViewModel { get; }
    private readonly IDeviceManagerService _deviceManagerService;
    public DataPage(DataViewModel viewModel,
        IDeviceManagerService deviceManagerService)
    {
        ViewModel = viewModel;
        DataContext = this;
        InitializeComponent();
        _deviceManagerService = deviceManagerService;
    }
}

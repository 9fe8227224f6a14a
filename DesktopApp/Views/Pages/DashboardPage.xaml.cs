/*
 * Supplies the dashboard view model to WPF-UI navigation and makes the page its own DataContext,
 * so XAML bindings go through ViewModel.
 */
using DesktopApp.ViewModels.Pages;
using Wpf.Ui.Abstractions.Controls;

namespace DesktopApp.Views.Pages;

public partial class DashboardPage : INavigableView<DashboardViewModel>
{
    public DashboardViewModel ViewModel { get; }

    
    public DashboardPage(DashboardViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;

        InitializeComponent();
    }
}

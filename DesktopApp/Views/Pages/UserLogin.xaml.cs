/*
 * Login page code-behind that shares the main window's view model and binds markup to it through
 * ViewModel.
 */
using DesktopApp.ViewModels.Windows;
using Wpf.Ui.Abstractions.Controls;

namespace DesktopApp.Views.Pages;

public partial class UserLogin : INavigableView<MainWindowViewModel>
{
    public MainWindowViewModel ViewModel { get; }

    public UserLogin(MainWindowViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        InitializeComponent();
    }
}

/*
 * Settings page code-behind; it sets itself as data context so markup binds through its ViewModel
 * property.
 */
using DesktopApp.ViewModels.Pages;
using Wpf.Ui.Abstractions.Controls;

namespace DesktopApp.Views.Pages;

public partial class SettingsPage : INavigableView<SettingsViewModel>
{
    public SettingsViewModel ViewModel { get; }
    public SettingsPage(SettingsViewModel viewModel)
    {
        ViewModel = viewModel;
        DataContext = this;
        InitializeComponent();

    }
}

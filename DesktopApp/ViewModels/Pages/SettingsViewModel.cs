using CommunityToolkit.Mvvm.ComponentModel;

namespace DesktopApp.ViewModels.Pages;

/// <summary>
/// The settings page binds nothing of its own yet.
/// </summary>
public partial class SettingsViewModel : ObservableObject
{
}

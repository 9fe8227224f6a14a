/*
 * Builds one generic host and registers in its container the navigation page provider, the
 * navigation service, the device manager, the main window, three pages with their view models, and
 * the login control, all as singletons. OnStartup starts the host, resolves the main window, shows
 * it and navigates it to DashboardPage. OnExit stops the device manager's timer and blocks until
 * its settings are saved; only then does it stop and dispose the host.
 */
using System.Windows;
using DesktopApp.Contracts.Services;
using DesktopApp.Services;
using DesktopApp.ViewModels.Pages;
using DesktopApp.ViewModels.UserControls;
using DesktopApp.ViewModels.Windows;
using DesktopApp.Views.Pages;
using DesktopApp.Views.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Wpf.Ui;
using Wpf.Ui.DependencyInjection;

namespace DesktopApp;

/// <summary>
/// The generic host holds the services, windows, pages and view models; the main window opens on
/// the dashboard.
/// </summary>
public partial class App
{
    private static readonly IHost _host = Host.CreateDefaultBuilder()
        .ConfigureServices((context, services) =>
        {
            services.AddNavigationViewPageProvider();
            services.AddSingleton<INavigationService, NavigationService>();
            services.AddSingleton<IDeviceManagerService, DeviceManagerService>();

            // Every registration is a singleton, so each GetRequiredService call for a type
            // returns the same instance for the life of the host.
            services.AddSingleton<MainWindow>();
            services.AddSingleton<MainWindowViewModel>();
            services.AddSingleton<DashboardPage>();
            services.AddSingleton<DashboardViewModel>();
            services.AddSingleton<DataPage>();
            services.AddSingleton<DataViewModel>();
            services.AddSingleton<SettingsPage>();
            services.AddSingleton<SettingsViewModel>();
            services.AddSingleton<UserLogin>();
        })
        .Build();

    private void OnStartup(object sender, StartupEventArgs e)
    {
        _host.Start();

        var window = _host.Services.GetRequiredService<MainWindow>();
        window.ShowWindow();
        window.Navigate(typeof(DashboardPage));
    }

    /// <summary>
    /// Waits for the settings to be saved before the process ends.
    /// </summary>
    private void OnExit(object sender, ExitEventArgs e)
    {
        var deviceManagerService = _host.Services.GetRequiredService<IDeviceManagerService>();
        deviceManagerService.StopTimer();
        deviceManagerService.SetSystemConfig().GetAwaiter().GetResult();

        // Disposing the host also disposes the services it created, so this must come after the
        // save that uses the device manager.
        _host.StopAsync().GetAwaiter().GetResult();
        _host.Dispose();
    }
}

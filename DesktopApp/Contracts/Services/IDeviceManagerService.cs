using System.Windows.Controls;
using DesktopApp.Models;
using TalvilioDBase;

namespace DesktopApp.Contracts.Services;

/// <summary>
/// The devices, the active one and the shared dialog; DeviceManagerService is the implementation.
/// </summary>
public interface IDeviceManagerService
{
    IEnumerable<Device> GetDevices();

    Device ChangeActiveDevice(Device activeDevice);

    Device GetActiveDevice();

    void LoadLicense();

    void SetContentPresenter(ContentPresenter contentPresenter);

    void SetTextBox(Wpf.Ui.Controls.TextBox textBox);

    void GetExplanation(ItemCommonInfo item);

    Task SetSystemConfig();

    void StopTimer();
}

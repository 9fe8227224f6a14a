/*
 * Holds the window title and the device whose communication error is shown. Changing ActiveDevice
 * also raises change notice for GroupTitle, which reads ActiveDevice.Name, so a device must be set
 * first.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using DesktopApp.Models;

namespace DesktopApp.ViewModels.Windows;

public partial class CommErrorViewModel:ObservableObject
{
    [ObservableProperty]
    private string _applicationTitle = Properties.Resources.Software_Title;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(GroupTitle))]
    private Device activeDevice;
    public string GroupTitle
    {
        get
        {
            return $"{Properties.Resources.CommError_00}：{ActiveDevice.Name}";
        }
    }
}

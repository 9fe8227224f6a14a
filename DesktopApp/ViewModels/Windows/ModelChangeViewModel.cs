/*
 * Shows the model of a chosen channel on a device, and pushes edited models to offline channels.
 * Setting ActiveDevice selects its first enabled, visible flag, and each flag change looks up its
 * model again. The change command marks edited models and requests read/write and monitor updates.
 */
using System.Linq;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using DesktopApp.Models;
using DesktopApp.Properties;


using TalvilioDBase;

using Wpf.Ui.Controls;

namespace DesktopApp.ViewModels.Windows;

public partial class ModelChangeViewModel : ObservableObject
{
    [ObservableProperty]
    private string? _applicationTitle = Resources.Software_Title;


    [ObservableProperty]
    private Device? activeDevice;

    [ObservableProperty]
    private DevFlag _devFlag;

    [ObservableProperty]
    private DevModel _devModel;

    private void GetDevModel(DevFlag devFlag)
    {
        ushort instrument = 0;
        // Digits anywhere in Content are joined, so "CH12" gives 12. On no digits or a value over
        // 65535, TryParse leaves instrument at 0 and the first model is shown.
        _ = ushort.TryParse(new string(devFlag.Content.Where(char.IsNumber).ToArray()), out instrument);

        // The parsed number is the index into DevModels, so "CH2" shows DevModels[2].
        DevModel = ActiveDevice!.DevModels[instrument];
    }

    [RelayCommand]
    private void ChangeDevModel(object sender)
    {
        // DevModels and DevFlags are read with the same index, so model i belongs to flag i.
        for (int i = 0; i < ActiveDevice!.DevModels.Count; i++)
        {
            if (ActiveDevice.DevModels[i].IsValueChange && !ActiveDevice.DevFlags[i].IsOnline)
            {
                ActiveDevice.DevModels[i].Change = true;

                ActiveDevice.DevFlags[i].IsModelChange = true;

                // Each IsRequestUpdate comes after a new BlockUpdateItems value: the read/write
                // set first, then the monitor set.
                ActiveDevice.ComCheck.BlockUpdateItems = ActiveDevice.ComCheck.BlockRWItems;
                ActiveDevice.DevFlags[i].IsRequestUpdate = true;

                ActiveDevice.ComCheck.BlockUpdateItems = ActiveDevice.ComCheck.BlockMonitorItems;
                ActiveDevice.DevFlags[i].IsRequestUpdate = true;

                ActiveDevice.ClearMonitorValue(ActiveDevice.DevFlags[i]);
            }
        }
    }

    partial void OnActiveDeviceChanged(Device? value)
    {
        // If no flag is enabled and visible, DevFlag and DevModel keep their previous values.
        foreach (DevFlag item in value!.DevFlags)
        {
            if (item.IsEnable && item.IsVisible)
            {
                // When item differs from the current flag, this setter already runs
                // OnDevFlagChanged, so the next line repeats the same lookup.
                DevFlag = item;

                GetDevModel(item);

                break;
            }
        }
    }

    partial void OnDevFlagChanged(DevFlag value)
    {
        GetDevModel(value);
    }
}

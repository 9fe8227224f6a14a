/*
 * Drives a firmware-update window for the active device: reading the installed version, deciding
 * whether a write is allowed, starting the write, blocking close during it, and exporting current
 * values to XML. When a device becomes active, the first visible flag is selected, change handlers
 * are attached once to the device and each of its firmwares, and the first firmware is selected.
 * The selected flag's digits become the firmware's instrument number. A read of the installed
 * version over the device's communication object, falling back to a boot-mode probe, updates
 * VersionOld, which re-runs the write-eligibility check.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopApp.Class;
using DesktopApp.FirmwareUpdates;
using DesktopApp.Models;
using DesktopApp.Services;
using DesktopApp.ViewModels.Pages;
using DesktopApp.Views.Pages;
using DesktopApp.Views.Windows;
using Microsoft.Extensions.DependencyInjection;
using TalvilioComm;
using TalvilioDBase;
using Wpf.Ui;
using Wpf.Ui.Abstractions;
using Wpf.Ui.Controls;
using Wpf.Ui.DependencyInjection;
using INavigationService = Wpf.Ui.INavigationService;

namespace DesktopApp.ViewModels.Windows;
public partial class FirmwareUpdateViewModel : ObservableObject
{
    
    [ObservableProperty]
    private string _applicationTitle = Properties.Resources.Software_Title;

    [ObservableProperty]
    private Device activeDevice = null!;
    /// <summary>
    /// DevFlag is set before the device's handlers exist, so on first activation it only updates
    /// the firmware if one is already selected. The IsInitFirmware flag keeps the handlers from
    /// being attached again when the device is reselected, which would otherwise fire them twice.
    /// </summary>
    partial void OnActiveDeviceChanged(Device value)
    {
        // If no flag is visible, DevFlag keeps whatever value it held before.
        foreach (var item in value.DevFlags)
        {
            if (item.IsVisible)
            {
                DevFlag = item;
                break;
            }
        }

        if (value.IsInitFirmware) return;
        InitFirmware(value);
        value.IsInitFirmware = true;
    }

    [ObservableProperty]
    private DevFlag devFlag = null!;
    partial void OnDevFlagChanged(DevFlag value)
    {
        if (ActiveDevice.Firmware is not null)
        {
            // Only the digits of the flag text are kept, so "Unit 12" gives instrument 12. If
            // there are no digits or the value exceeds 65535, TryParse fails and the instrument
            // becomes 0.
            _ = ushort.TryParse(new string([.. value.Content.Where(char.IsNumber)]), out ushort instrument);
            ActiveDevice.Firmware.Instrument = instrument;
        }
    }

    private void InitFirmware(Device device)
    {
        foreach (var item in device.Firmwares)
        {
            // These handlers act on whichever firmware is active when the event fires, not on the
            // sender.
            item.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "Instrument")
                {
                    ActiveDevice.Firmware.Reset();
                }
                else if (e.PropertyName == "VersionOld")
                {
                    // A newly read installed version re-evaluates whether writing is allowed.
                    CheckIsWrite();
                }
            };
        }

        // Reacts to the selection made just below, so a newly chosen firmware inherits the current
        // flag's instrument number.
        device.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == "Firmware" && DevFlag is not null)
            {
                _ = ushort.TryParse(new string([.. DevFlag.Content.Where(char.IsNumber)]), out ushort instrument);
                device.Firmware.Instrument = instrument;
            }
        };
        device.Firmware = device.Firmwares.First();
    }

    /// <summary>
    /// Strips everything but digits, so "V1.05" becomes 105. With no digits, TryParse fails and
    /// sets 0, replacing the NaN start value.
    /// </summary>
    private double ChangeVersion(string value)
    {
        double version = double.NaN;
        _ = double.TryParse(new string([.. value.Where(char.IsNumber)]), out version);
        return version;
    }
    private void CheckIsWrite()
    {
        // Matching versions leave nothing to write, whatever the other flags say.
        if (ActiveDevice.Firmware.VersionOld.Equals(ActiveDevice.Firmware.VersionNew))
        {
            ActiveDevice.Firmware.IsWrite = false;
            return;
        }
        else if (ActiveDevice.Firmware.IsReWrite)
        {
            // Rewrite mode skips the version comparison; writing is still allowed only while the
            // device is offline.
            ActiveDevice.Firmware.IsWrite = !ActiveDevice.IsOnline;
            return;
        }
        else if (!string.IsNullOrEmpty(ActiveDevice.Firmware.VersionOld) && !string.IsNullOrEmpty(ActiveDevice.Firmware.VersionNew))
        {
            double oldVer = ChangeVersion(ActiveDevice.Firmware.VersionOld);
            double newVer = ChangeVersion(ActiveDevice.Firmware.VersionNew);
            // Versions compare as digit runs, so "V1.05" (105) against "V1.10" (110) is writable,
            // while "V1.9" (19) against "V1.10" (110) compares the same way despite the different
            // digit counts.
            if (oldVer < newVer)
            {
                // Parse errors in the hex image block the write even when the new version is
                // higher.
                if (ActiveDevice.Firmware.Hex.ParseErrorInfo.Count > 0)
                {
                    ActiveDevice.Firmware.IsWrite = false;
                    return;
                }
                ActiveDevice.Firmware.IsWrite = !ActiveDevice.IsOnline;
            }
            else
            {
                ActiveDevice.Firmware.IsWrite = false;
            }
        }
        else
        {
            ActiveDevice.Firmware.IsWrite = false;
        }
    }
    /// <summary>
    /// Uses the view model's selected flag for the comm-error check, not the flag indexed by fw's
    /// instrument.
    /// </summary>
    private void CheckVersion(Firmware fw)
    {
        ushort neqNo = fw.Instrument;
        Ecst rci;
        if (!DevFlag.IsComErr)
        {
            rci = ActiveDevice.ComCheck.OneItemRead(neqNo, ActiveDevice.Firmware.VersionAddr, 1, 100);
            try
            {
                if (rci == Ecst.Normal)
                {
                    // Single throws on zero or several matches; the empty catch then leaves
                    // VersionOld unchanged.
                    ItemCommonInfo info = ActiveDevice.ComCheck.CommonInfos.Single(x => x.Instrument == neqNo && x.Address == ActiveDevice.Firmware.VersionAddr);
                    ActiveDevice.Firmware.VersionOld = "V" + info.DisplayValue;
                }
                else
                {
                    BootModeChk(fw);
                }
            }
            catch (Exception)
            {
            }

            // Offline devices get their port closed after each check, so a later connect reopens
            // it.
            if (!ActiveDevice.IsOnline)
            {
                ActiveDevice.ComCheck.SKCom.PortClose();
                ActiveDevice.ComCheck.ComPortOpen = false;
            }
        }
    }

    private bool BootModeChk(Firmware fw)
    {
        // Boot-mode communication settings stay in force until LoadComSet restores the normal
        // ones. The exception is swallowed so that restore always runs, with ret left empty on
        // failure.
        ActiveDevice.ComCheck.BootModeSetCom(fw);
        string ret = string.Empty;
        string target = ActiveDevice.ComCheck.GetEqAddr(fw.Instrument);
        try
        {
            ret = ActiveDevice.ComCheck.ReadDT(target, "0000", "0001", 1, 100);
        }
        catch (Exception ex)
        {
            _ = ex.Message;
        }
        fw.IsBootMode = ActiveDevice.ComCheck.ComErrMk(fw.Instrument, ret) == Ecst.Normal;

        ActiveDevice.ComCheck.LoadComSet();
        return fw.IsBootMode;
    }

    [RelayCommand]
    private Task FirmwareGetOldVersion(object sender)
    {
        // The reset happens on the calling thread before the background read begins.
        ActiveDevice.Firmware.Reset();
        return Task.Run(async () =>
        {
            Console.WriteLine("task: ReadOldVersion");
            ushort neqNo = ActiveDevice.Firmware.Instrument;
            // The flag list is indexed by the instrument number, so that number must be a valid
            // index or the task faults.
            DevFlag devFlag = ActiveDevice.DevFlags[neqNo];
            if (!devFlag.IsComErr)
            {
                short bRet = await Task.Run(() => ActiveDevice.ComCheck.ConnectChk(neqNo));
                if (bRet == (short)ComCheck.ResultCode.RESULT_CODE_NORMAL)
                {
                    await Task.Run(() => CheckVersion(ActiveDevice.Firmware));
                }
                else
                {
                    bool isBootMode = false;
                    if (!ActiveDevice.IsOnline)
                    {
                        // The boot-mode probe is tried only offline; an online device goes
                        // straight to error reporting.
                        isBootMode = await Task.Run(() => BootModeChk(ActiveDevice.Firmware));
                    }
                    if (!isBootMode)
                    {
                        if (!ActiveDevice.ComCheck.ComPortOpen)
                        {
                            ActiveDevice.ShowErrorMsg(true, false, true, false);
                        }
                        else
                        {
                            // Only receive and send failures produce a message here; other codes
                            // stay silent.
                            switch (bRet)
                            {
                                case (short)ComCheck.ResultCode.RESULT_CODE_ERROR_RECIVE:
                                    ActiveDevice.ShowErrorMsg(true, true, true, false, [devFlag.Content]);
                                    break;
                                case (short)ComCheck.ResultCode.RESULT_CODE_ERROR_SEND:
                                    ActiveDevice.ShowErrorMsg(true, true, false, false, null);
                                    break;
                            }
                        }
                    }
                    if (!ActiveDevice.IsOnline)
                    {
                        ActiveDevice.ComCheck.SKCom.PortClose();
                        ActiveDevice.ComCheck.ComPortOpen = false;
                    }
                }
            }
            else
            {
                ActiveDevice.ShowErrorMsg(true, true, true, false, [devFlag.Content]);
            }
        });
    }

    [RelayCommand]
    private Task FirmwareUpdate(object sender)
    {
        return Task.Run(() =>
        {
            Console.WriteLine("task: FirmwareUpdate");
            ushort neqNo = ActiveDevice.Firmware.Instrument;
            DevFlag dev = ActiveDevice.DevFlags[neqNo];
            if (!dev.IsComErr)
            {
                // Skips a second start while a write step is in progress.
                if (ActiveDevice.Firmware.WriteStep != (ushort)FWStsStep.WRITE_STEP)
                {
                    // The write runs on the UI thread. The returned task finishes once it is
                    // queued, not when writing ends.
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        ActiveDevice.Firmware.WriteStatus.Clear();
                        FWProgram program = new(ActiveDevice);
                        program.WriteStart();
                        program.WriteEnd();
                    }));
                }
            }
            else
            {
                ActiveDevice.ShowErrorMsg(true, true, true, false, [dev.Content]);
            }
        });
    }
    /// <summary>
    /// Values are taken from the cached common infos for the instrument parsed from the selected
    /// flag, not from the firmware's instrument.
    /// </summary>
    private void SaveToFile(Device device, string fileName)
    {
        if (device.IsAvailable)
        {
            var itemInfo = new ItemConfig();

            itemInfo.PRS = device.DevicePRS;
            itemInfo.Version = Common.GetAssemblyVersion();

            if (DevFlag is not null)
            {
                _ = ushort.TryParse(new string([.. DevFlag.Content.Where(char.IsNumber)]), out ushort noTarget);

                foreach (var item in device.ComCheck.BlockRWItems)
                {
                    // The first four characters are read as a hex start address. For example,
                    // "0100H" with size 3 yields 0100H, 0101H and 0102H.
                    string addr = item.Address[..4];
                    ushort cnt = item.Size;
                    var addrs = Convert.ToInt32(addr, 16);
                    int curAddr = 0;

                    for (ushort i = 0; i < cnt; i++)
                    {
                        try
                        {
                            curAddr = addrs + i;
                            string getAddress = $"{curAddr:X4}H";
                            // Addresses with no single cached entry throw here and are skipped by
                            // the empty catch.
                            var ic = device.ComCheck.CommonInfos.Single(x => x.Instrument == noTarget && x.Address == getAddress);

                            if (ic is not null)
                            {
                                itemInfo.ItemLists.Add(new()
                                {
                                    Instrument = ic.Instrument,
                                    Address = ic.Address,
                                    Value = ic.Value,
                                });
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
            }

            // No file is written when nothing was collected.
            if (itemInfo.ItemLists.Count > 0)
            {
                XmlSerializerService.SerializeToXml(fileName, itemInfo);
            }
        }
    }

    [RelayCommand]
    private void FileDownload(object sender)
    {
        Console.WriteLine("Start function: FileDownload");

        var sfd = new System.Windows.Forms.SaveFileDialog();
        // The folder is created before the dialog opens, so it exists even if the user cancels.
        string saveFolderPath = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "Example Instruments"), "SWC-RIOx01M_V101", ActiveDevice.Name, "Setdata");

        // Check and create folder if not exist
        if (!Directory.Exists(saveFolderPath))
        {
            Directory.CreateDirectory(saveFolderPath);
        }

        sfd.InitialDirectory = saveFolderPath;
        sfd.Filter = "*.xml(Data file)|*.xml";
        sfd.DefaultExt = "xml";
        // Time fields are not zero-padded, so 9:05:07 gives "9_5_7".
        sfd.FileName = $"{DateTime.Now.Year}_{DateTime.Now.Month}_{DateTime.Now.Day}_{DateTime.Now.Hour}_{DateTime.Now.Minute}_{DateTime.Now.Second}.xml";
        sfd.RestoreDirectory = true;

        if (sfd.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;

        SaveToFile(ActiveDevice, sfd.FileName);
    }

    [RelayCommand]
    private void Closing(System.ComponentModel.CancelEventArgs e)
    {
        // Closing is refused while a write is in progress, so the write cannot be cut off by the
        // window closing.
        if (ActiveDevice.Firmware.WriteStep == (ushort)FWStsStep.WRITE_STEP)
        {
            e.Cancel = true;
        }
        else
        {
            ActiveDevice.Firmware.Reset();
        }
    }

    [RelayCommand]
    void DialogClosing(ContentDialogClosingEventArgs args)
    {
        //Get the parent of the dialog object - since the using dialog is in a separate XAML file, we can gather its view from here
        ContentDialog? dialog = args.Source as ContentDialog;
        
        // Runs for every close result, before rewrite mode is set.
        ActiveDevice.Firmware.Reset();

        if (dialog is not null)
        {
            if (args.Result == ContentDialogResult.Primary)
            {
                // Set after the reset so it is in place when the update evaluates the firmware.
                // The update command is started without awaiting it.
                ActiveDevice.Firmware.IsReWrite = true;
                FirmwareUpdateCommand.ExecuteAsync(this);
            }
            // Disabled after any close, so the primary action cannot be triggered again from this
            // dialog.
            dialog.IsPrimaryButtonEnabled = false;
        }
    }

}

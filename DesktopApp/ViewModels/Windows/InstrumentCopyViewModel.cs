/*
 * View model for a window that copies writable register values from one instrument of the active
 * device to another. Choosing a device picks default source and target flags, and any change to
 * either flag recomputes IsCopy, which is true only when the two differ. The Copy command asks for
 * confirmation, runs InstrumentCopy on a worker thread and then reports completion. InstrumentCopy
 * walks every address block, overwrites differing target values, marks the target flag as holding
 * copied data and requests an update.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopApp.Models;
using DesktopApp.Properties;
using TalvilioDBase;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace DesktopApp.ViewModels.Windows
{
    public partial class InstrumentCopyViewModel : ObservableObject
    {
        #region ObservableProperty
        [ObservableProperty]
        private string? _applicationTitle = Resources.Software_Title;
        [ObservableProperty]
        private Device activeDevice;
        [ObservableProperty]
        private DevFlag _devFlagSource;
        [ObservableProperty]
        private DevFlag _devFlagTarget;
        [ObservableProperty]
        private bool _isCopy;
        #endregion
        #region Procedure
        /// <summary>
        /// Instrument numbers come from the digits in each flag's Content, so "Instrument 12" gives
        /// 12; if Content has no digits, TryParse fails and the number is 0.
        /// </summary>
        public void InstrumentCopy(Device device, DevFlag source, DevFlag target)
        {
            ushort noSource = 0;
            ushort.TryParse(string.Concat(source.Content.Where(char.IsNumber)), out noSource);
            ushort noTarget = 0;
            ushort.TryParse(string.Concat(target.Content.Where(char.IsNumber)), out noTarget);

            foreach (var item in device.ComCheck.BlockRWItems)
            {
                // Each block gives a start address in its first four characters, read as hex, and
                // a count in Item2. A block of "0100" with count 3 visits 0100H, 0101H and 0102H.
                string highAddress = item.Item1.Substring(0, 4);
                int intAddress = Convert.ToInt32(highAddress, 16);
                for (ushort i = 0; i < item.Item2; i++)
                {
                    int newAddress = intAddress + i;
                    // Formats the address as four uppercase hex digits plus "H" so that it matches
                    // the Address strings in CommonInfos.
                    string getAddress = string.Format("{0:X4}H", newAddress);
                    try
                    {
                        // Single throws when an address has no entry or more than one for that
                        // instrument. The catch below logs the message and moves on to the next
                        // address.
                        var fromItemCommonInfo = device.ComCheck.CommonInfos.Single(x => (x.Instrument == noSource) && (x.Address == getAddress));

                        var toItemCommonInfo = device.ComCheck.CommonInfos.Single(x => (x.Instrument == noTarget) && (x.Address == getAddress));
                        if ((fromItemCommonInfo != null) && (toItemCommonInfo != null))
                        {
                            // A value is copied only when both entries are RW or WOnly and the
                            // values differ. The target flag is then marked as copied data rather
                            // than file data or a model change.
                            if ((fromItemCommonInfo.ReadWriteProperty == (int)RWType.RW) || (fromItemCommonInfo.ReadWriteProperty == (int)RWType.WOnly))
                            {
                                if ((toItemCommonInfo.ReadWriteProperty == (int)RWType.RW) || (toItemCommonInfo.ReadWriteProperty == (int)RWType.WOnly))
                                {
                                    if (toItemCommonInfo.Value != fromItemCommonInfo.Value)
                                    {
                                        Console.WriteLine($"Copy from Instrument {fromItemCommonInfo.Instrument} to {toItemCommonInfo.Instrument} value:{fromItemCommonInfo.Value}");
                                        toItemCommonInfo.Value = fromItemCommonInfo.Value;
                                        target.IsCopyData = true;
                                        target.IsFileData = false;
                                        target.IsModelChange = false;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            if (target.IsCopyData)
            {
                // Runs only when at least one value was copied; every read/write block is queued
                // for update.
                device.ComCheck.BlockUpdateItems = device.ComCheck.BlockRWItems;
                target.IsRequestUpdate = true;
            }
        }
        #endregion
        #region Partial
        /// <summary>
        /// Takes the first visible, enabled flag as the source and the next such flag after it as
        /// the target. If no second flag exists, the target keeps its earlier value.
        /// </summary>
        partial void OnActiveDeviceChanged(Device value)
        {
            for (int i = 0; i < value.DevFlags.Count; i++)
            {
                var item = value.DevFlags[i];
                if (item.IsVisible && item.IsEnable)
                {
                    DevFlagSource = item;
                    for (int y = i + 1; y < value.DevFlags.Count; y++) 
                    {
                        var item2 = value.DevFlags[y];
                        if (item2.IsVisible && item2.IsEnable)
                        {
                            DevFlagTarget = item2;  
                            break;
                        }
                    }
                    break;
                }
            }
            // Recomputed here because the source setter's handler ran before the target was
            // updated.
            if ((DevFlagSource != null) && (DevFlagTarget != null))
            {
                if (DevFlagTarget.Equals(DevFlagSource))
                    IsCopy = false;
                else
                    IsCopy = true;
            }
            else
                IsCopy = false;
        }
        /// <summary>
        /// Copying is allowed only when the new source differs from the current target.
        /// </summary>
        partial void OnDevFlagSourceChanged(DevFlag value)
        {
            if (!value.Equals(DevFlagTarget)) IsCopy = true;
            else IsCopy = false;
        }
        partial void OnDevFlagTargetChanged(DevFlag value)
        {
            if (!value.Equals(DevFlagSource)) IsCopy = true;
            else IsCopy = false;
        }
        #endregion

        #region Command
        /// <summary>
        /// The toolkit generates CopyCommand from this method.
        /// </summary>
        [RelayCommand]
        private async Task Copy(object sender)
        {
            if (DevFlagSource != null && DevFlagTarget != null)
                if (!DevFlagSource.Equals(DevFlagTarget))
                {
                    string title = Resources.Software_Title;
                    if ((MessageBox.Show(
                            string.Format(Resources.SubDisp_Copy_00_msg, DevFlagSource.Content, DevFlagTarget.Content),
                            title,
                            MessageBoxButton.YesNo,
                            MessageBoxImage.Question) == MessageBoxResult.Yes)
                        )
                    {
                        // Runs the copy off the UI thread. The await resumes on the caller's
                        // context, so the completion message is shown afterwards.
                        await Task.Run(() =>
                        {
                            InstrumentCopy(ActiveDevice, DevFlagSource, DevFlagTarget);
                        });
                        title = Resources.Software_Title;
                        System.Windows.MessageBox.Show(Resources.SubDisp_Copy_01_msg, title, MessageBoxButton.OK,
                            MessageBoxImage.Information);
                    }
                }
        }
        #endregion
    }
}

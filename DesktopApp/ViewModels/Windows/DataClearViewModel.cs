/*
 * Asks the user to confirm a data clear, writes each clear item's value to the device, rereads the
 * listed items and reports the result in a message box. When the active device changes, its first
 * checked and enabled flag is kept as DevFlag. The write loop stops at the first failed or
 * unmatched item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using TalvilioDBase;
using TalvilioDBase.Helpers;
using DesktopApp.Contracts.Services;
using DesktopApp.Models;
using DesktopApp.Properties;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Device = DesktopApp.Models.Device;

namespace DesktopApp.ViewModels.Windows;

public partial class DataClearViewModel:ObservableObject
{
    [ObservableProperty]
    private string _applicationTitle = Resources.Software_Title;

    [ObservableProperty]
    private Device activeDevice;
    [ObservableProperty]
    private DevFlag _devFlag;

    /// <summary>
    /// Takes the first flag that is both checked and enabled; if none qualifies, DevFlag keeps its
    /// earlier value.
    /// </summary>
    partial void OnActiveDeviceChanged(Device value)
    {
        foreach (var item in value.DevFlags)
        {
            if (item.IsChecked && item.IsEnable)
            {
                DevFlag = item;
                break;
            }
        }
    }
    [RelayCommand]
    private Task DataClear(object sender)
    {
		return Task.Run(() =>
        {
	        // The message boxes and device calls run on the UI thread through the dispatcher, and
	        // the command waits for the whole clear.
	        return System.Windows.Application.Current.Dispatcher.Invoke(async () =>
	        {
		        Console.WriteLine("Start task: DataClear");
                // A sender that is not a ClearDetail makes the command do nothing.
                var clearDetail = sender as ClearDetail;
		        if(clearDetail != null)
		        {
			        var caption = Resources.Software_Title;
					var ret = System.Windows.MessageBox.Show(clearDetail.ClearNote, caption, 
				        MessageBoxButton.YesNo, MessageBoxImage.Warning);
			        if (ret == MessageBoxResult.Yes)
			        {
				        var Devf = ActiveDevice.DevFlags[clearDetail.Instrument];
				        var clearItems = clearDetail.ClearItemsInfo;
				        var noTarget = clearDetail.Instrument;
				        // Starts at NG, so if no item reaches a write, the final check still sees
				        // NG.
				        var retWriting = Ecst.NG;
				        foreach (var clearItemInfo in clearItems)
				        {
					        try
					        {
						        // Single throws when zero or several entries match. The catch then
						        // counts the item as failed, like a failing write.
						        var thisInfo = ActiveDevice.ComCheck.CommonInfos.
							        Single(x => (x.Instrument == noTarget) &&
							             (x.Address == clearItemInfo.Item1));
						        if (thisInfo != null)
						        {
							        // Only items with the erase or trend-report read/write
							        // property are written; others are skipped without changing
							        // retWriting.
							        if ((thisInfo.ReadWriteProperty == (int)RWType.RWParaErase) ||
							            (thisInfo.ReadWriteProperty == (int)RWType.TrendReport))
							        {
								        System.Console.WriteLine($"Write for{thisInfo.Address}:{clearItemInfo.Item2}");
							        var clearValue = clearItemInfo.Item2;
							        // Puts four zeros before the converted value and takes four
							        // characters from the right, giving a fixed four-character
							        // string for the write.
							        var wstrs = API.Right("0000" +
							             API.ConvLongToHex(clearValue), 4);
							        retWriting = ActiveDevice.ComCheck.OneItemWrite(
									        thisInfo, 1, wstrs, false, clearItemInfo.Item3);

							        // Any result above ComNoError counts as a failed write and
							        // stops the loop, so later items stay unwritten.
							        if (retWriting > Ecst.ComNoError)
							        {
								        break;
							        }
						        }
					        }
					        }
					        catch (Exception ex)
					        {
						        System.Console.WriteLine(ex.Message);
						        retWriting = Ecst.NG;
						        break;
					        }
				        }

				        // The listed items are reread whether or not the writes succeeded; the
				        // continuation closes the read/write dialog once the read task ends in any
				        // state.
				        await ActiveDevice.ReadNormalItems(clearDetail.UpdateItems, noTarget).ContinueWith(s =>
				        {
					        ActiveDevice.CloseRWDialog();
				        });

				        // Hands the reread item list to the communication check and flags the
				        // instrument for an update.
				        ActiveDevice.ComCheck.BlockUpdateItems = clearDetail.UpdateItems;
				        Devf.IsRequestUpdate = true;
						var title = Resources.Software_Title;
				        if (retWriting > Ecst.ComNoError)
				        {
					        System.Windows.MessageBox.Show(string.Format(Resources.DataClear_Msg_01,
						        clearDetail.ClearContent), title, MessageBoxButton.OK, MessageBoxImage.Error);
				        }
				        else
				        {
					        System.Windows.MessageBox.Show(string.Format(Resources.DataClear_Msg_00,
						        clearDetail.ClearContent), title, MessageBoxButton.OK, MessageBoxImage.Information);
				        }
			        }
		        }
	        });
        });
    }
}

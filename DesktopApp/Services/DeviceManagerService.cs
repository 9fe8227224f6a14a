/*
 * Builds the fixed list of three device descriptions, restores each one's saved settings from
 * System.xml in the roaming application-data folder, and initialises a device the first time its
 * IsAvailable turns true: unit flags, communication tables, list views, graph data and saved
 * selections, in that order. Property-changed handlers attached here keep unit checks, protocol
 * limits and list-view counts in step, and probe a unit over the link when it is checked while the
 * device is online. A value edit starts as bits in an item's RequestToProduct, goes to the ten-key
 * dialog, the keyboard path or a direct block write, and ends in SettingValue, which writes to the
 * unit and queues related items for read-back. ActiveDevice, set through ChangeActiveDevice, is
 * what the edit path works on, and one shared content dialog serves both the ten-key pad and the
 * read/write screen. SetSystemConfig writes the current state back to the same XML file.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using MivevelIntegrated.Models;
using System.Collections.Generic;
using DesktopApp.Models;
using DesktopApp.Contracts.Services;
using static DesktopApp.Class.Common;
using DesktopApp.Views.UserControls;
using Wpf.Ui.Controls;
using TalvilioDBase.Helpers;
using TalvilioDBase;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopApp.Services
{
    /// <summary>
    /// One instance holds the state of every device, and all handlers it attaches close over that
    /// instance, so devices and dialogs stay tied to the service that built them.
    /// </summary>
    public class DeviceManagerService : IDeviceManagerService
    {
        /// <summary>
        /// Settings read from System.xml at construction. It is null when the file is missing or
        /// deserialises to null, in which case each device gets defaults. SetSystemConfig replaces
        /// it as a whole.
        /// </summary>
        private SystemConfig SystemConfig;

        /// <summary>
        /// Text box that gets focus back, with the caret at the start, when a setting finishes. It
        /// stays null until SetTextBox is called, and then the focus step is skipped.
        /// </summary>
        private Wpf.Ui.Controls.TextBox? _textBoxSelected;
        /// <summary>
        /// One dialog is reused for the ten-key pad and for the read/write screen. It is created by
        /// SetContentPresenter, so one of those screens can be shown only after that call or after
        /// ShowRWDialog finds the main window's presenter.
        /// </summary>
        private ContentDialog _dialog;
        /// <summary>
        /// Device that the edit path works on: GetExplanation, MakeValueSet, SettingValue and the
        /// follow-up reads. It is set only through ChangeActiveDevice, and those methods use it
        /// without a null check.
        /// </summary>
        private Device ActiveDevice;
        /// <summary>
        /// The three devices from AllCompanies. AllDevices assigns the list, and the constructor
        /// assigns the same list again from the task result.
        /// </summary>
        private IEnumerable<Device> ListDevices;
        /// <summary>
        /// Shared tick source that advances every device's Timer counter.
        /// </summary>
        private DispatcherTimer Timer100ms;

        public DeviceManagerService()
        {
            // Registers the code-page encodings that .NET Core leaves out by default, so later
            // code can get legacy encodings by code page number.
            System.Text.Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The config must load before the device list, because AllDevices reads SystemConfig
            // to set IsAvailable, and a change to true runs full device initialisation.
            SystemConfig = GetSystemConfig();
            // The task has already completed when it returns, so .Result does not wait. By the
            // time it returns, AllDevices has run and every device handler is attached.
            ListDevices = InitDeviceSupportAsync().Result;

            // A DispatcherTimer belongs to the dispatcher of the thread that creates it, so Tick
            // runs on the thread that ran this constructor.
            Timer100ms = new DispatcherTimer();
            Timer100ms.Tick += Timer100ms_Tick;
            Timer100ms.Interval = TimeSpan.FromMilliseconds(100);
            Timer100ms.Start();
        }

        /// <summary>
        /// Adds one to each device's Timer every 100 ms, so ten ticks make one second. Devices that
        /// are not available are counted as well.
        /// </summary>
        private void Timer100ms_Tick(object sender, EventArgs e)
        {
            foreach (var device in ListDevices)
            {
                device.Timer++;
            }
        }

        /// <summary>
        /// Stops the shared counter for all devices. Nothing in this class starts it again.
        /// </summary>
        public void StopTimer()
        {
            Timer100ms.Stop();
        }

        /// <summary>
        /// Replaces _dialog with a new dialog hosted in the given presenter. Closing handlers
        /// attached to the earlier dialog stay with that dialog and do not carry over.
        /// </summary>
        public void SetContentPresenter(ContentPresenter contentPresenter)
        {
            _dialog = new ContentDialog(contentPresenter);
            _dialog.Padding = new System.Windows.Thickness(10, 10, 10, 10);
            _dialog.VerticalContentAlignment = System.Windows.VerticalAlignment.Stretch;
        }

        /// <summary>
        /// Stores the text box that SettingComplete and ErrorSettingComplete refocus.
        /// </summary>
        public void SetTextBox(Wpf.Ui.Controls.TextBox textBox)
        {
            _textBoxSelected = textBox;
        }

        /// <summary>
        /// Copies into ActiveDevice.Explanation the explanation of the first list view's entry that
        /// has the same address and Instrument 1. Single throws when no entry or more than one
        /// entry matches, and the empty catch then leaves the current explanation as it was. A null
        /// item does nothing.
        /// </summary>
        public void GetExplanation(ItemCommonInfo item)
        {
            if (item != null)
            {
                try
                {
                    var fillItem = ActiveDevice.ListViews[0].CommonInfos.Single(x => x.Address == item.Address && x.Instrument == 1);
                    if (fillItem != null)
                    {
                        ActiveDevice.Explanation = fillItem.Explanation;
                    }
                }

                catch (Exception ex)
                { }
            }
        }
        /// <summary>
        /// Sets the model's action support for the current license flag. The two &amp;= lines can
        /// only switch the visibility flags off: without a license they become false, and with one
        /// they keep their value. Regaining a license therefore does not show them again here.
        /// </summary>
        private void UpdateLicense(Device device)
        {
            var isLicense = Properties.Settings.Default.IsLicense;
            // A PRS that matches none of the cases leaves device.Action as it was.
            switch (device.DevicePRS)
            {
                case (int)MIVEVEL_PRSCode.RICUA:
                    device.Action = RICUA.GetDevActionSupport(isLicense);
                    break;
                case (int)MIVEVEL_PRSCode.RICUD:
                    device.Action = RICUD.GetDevActionSupport(isLicense);
                    break;
                case (int)MIVEVEL_PRSCode.QPM1:
                    device.Action = QPM1.GetDevActionSupport(isLicense);
                    break;
            }

            device.DevNumVisible &= isLicense;
            device.TabGraphVisible &= isLicense;
        }

        /// <summary>
        /// Applies the license only to available devices. Unavailable ones are skipped, and their
        /// flags keep whatever values they had.
        /// </summary>
        public void LoadLicense()
        {
            foreach (var device in ListDevices)
            {
                if (device.IsAvailable)
                {
                    UpdateLicense(device);
                }
            }
        }
        /// <summary>
        /// Creates the communication object for one device and fills it with the model's tables,
        /// chosen by PRS. It then merges the main and SIF item lists and attaches handlers.
        /// DevFlags must already exist, from InitDevFlag, because the clear loop near the end walks
        /// them.
        /// </summary>
        private void InitComm(Device device)
        {
            // The unit count is passed as a ushort, so a MaxEqCount of 17 gives 17 units to the
            // communication object.
            device.ComCheck = new((ushort)device.MaxEqCount, device.DevicePRS);
            switch (device.DevicePRS)
            {
                case (int)MIVEVEL_PRSCode.RICUA:
                    device.ComCheck.CommonInfos = RICUA.GetItemCommonInfos();
                    device.ComCheck.SifCommonInfos = RICUA.GetSifItemCommonInfos();
                    device.ComCheck.BlockRWItems = RICUA.GetRWItems();
                    device.ComCheck.BlockMonitorItems = RICUA.GetMonitorItems();
                    device.ComCheck.UpdateComSet(RICUA.GetComSet());
                    device.ModelName = RICUA.GetModelName();
                    device.DevModels = RICUA.GetDevModels();
                    device.ClearModels = RICUA.GetDevClearModels();

                    break;
                case (int)MIVEVEL_PRSCode.RICUD:
                    device.ComCheck.CommonInfos = RICUD.GetItemCommonInfos();
                    device.ComCheck.SifCommonInfos = RICUD.GetSifItemCommonInfos();
                    device.ComCheck.BlockRWItems = RICUD.GetRWItems();
                    device.ComCheck.BlockMonitorItems = RICUD.GetMonitorItems();
                    device.ComCheck.UpdateComSet(RICUD.GetComSet());
                    device.ModelName = RICUD.GetModelName();
                    device.DevModels = RICUD.GetDevModels();
                    device.ClearModels = RICUD.GetDevClearModels();

                    break;
                case (int)MIVEVEL_PRSCode.QPM1:
                    device.ComCheck.CommonInfos = QPM1.GetItemCommonInfos();
                    device.ComCheck.SifCommonInfos = QPM1.GetSifItemCommonInfos();
                    device.ComCheck.BlockRWItems = QPM1.GetRWItems();
                    device.ComCheck.BlockMonitorItems = QPM1.GetMonitorItems();
                    device.ComCheck.UpdateComSet(QPM1.GetComSet());
                    device.ModelName = QPM1.GetModelName();
                    // Only this model gets PLC tree nodes and firmware lists. The other two models
                    // leave both unset.
                    device.PlcTreeNodes = QPM1.GetPLCModels();
                    device.DevModels = QPM1.GetDevModels();
                    device.ClearModels = QPM1.GetDevClearModels();
                    device.Firmwares = QPM1.GetFirmwares();
                    break;
            }

            // AllCommon holds the main items followed by the SIF items. SettingValue's local path
            // searches it by unit and address, so an item is found only if it is in one of these
            // two lists.
            device.ComCheck.AllCommon = device.ComCheck.CommonInfos.Concat(device.ComCheck.SifCommonInfos).ToList();

            // Reacts to communication-setting changes only while the device is available. A
            // protocol change reapplies the unit-number limits and moves selections off numbers
            // the new protocol rejects, and an AllPortSelect change rebuilds the port name. Every
            // change, of any property, then calls LoadComSet.
            device.ComCheck.ComSet.PropertyChanged += (s, e) =>
            {
                if (device.IsAvailable)
                {
                    Console.WriteLine(e.PropertyName);
                    if (e.PropertyName == nameof(device.ComCheck.ComSet.Protocol))
                    {
                        UpdateDevFlag(device);
                        UpdateComboBoxDevSelected(device);
                    }
                    else if (e.PropertyName == nameof(device.ComCheck.ComSet.AllPortSelect))
                    {
                        device.ComCheck.MakeComName(device.ComCheck.ComSet);
                    }
                    device.ComCheck.LoadComSet();
                }
            };
            // Calls ClearMonitorValue once for each unit flag, so every unit starts from a cleared
            // monitor state.
            foreach (var item in device.DevFlags)
            {
                device.ClearMonitorValue(item);
            }

            // Only the main items get the request handler here. The SIF items get it when
            // IsInitPlc turns true, in the device handler set up by AllDevices.
            foreach (var item in device.ComCheck.CommonInfos)
            {
                item.PropertyChanged += ItemCommonInfo_PropertyChanged;
            }
        }

        /// <summary>
        /// Unit number 0 is usable only with the Talvilio protocol and number 95 only with Modbus;
        /// the unusable one is hidden, unchecked and disabled. Number 95 exists only when
        /// MaxEqCount is at least 96, so with the listed models' count of 17 the check here does
        /// not guard the index DevFlags[95].
        /// </summary>
        private void UpdateDevFlag(Device device)
        {
            // Any protocol other than the two Modbus names goes through the same steps as the
            // first case, so unit 0 is shown and unit 95 hidden by default.
            switch (device.ComCheck.ComSet.Protocol)
            {
                case "Talvilio":
                    device.DevFlags[0].IsVisible = true;
                    device.DevFlags[0].IsEnable = true;
                    if (device.MaxEqCount >= 95)
                    {
                        device.DevFlags[95].IsVisible = false;
                        device.DevFlags[95].IsChecked = false;
                        device.DevFlags[95].IsEnable = false;
                    }
                    break;
                case "Modbus ASCII":
                case "Modbus RTU":
                    // Unchecking unit 0 raises its IsChecked handler, which clears its status
                    // flags and counts the selection again.
                    device.DevFlags[0].IsVisible = false;
                    device.DevFlags[0].IsChecked = false;
                    device.DevFlags[0].IsEnable = false;
                    if (device.MaxEqCount >= 95)
                    {
                        device.DevFlags[95].IsVisible = true;
                        device.DevFlags[95].IsEnable = true;
                    }
                    break;
                default:
                    device.DevFlags[0].IsVisible = true;
                    device.DevFlags[0].IsEnable = true;
                    if (device.MaxEqCount >= 95)
                    {
                        device.DevFlags[95].IsVisible = false;
                        device.DevFlags[95].IsChecked = false;
                        device.DevFlags[95].IsEnable = false;
                    }
                    break;
            }
        }
        /// <summary>
        /// Moves list-view and program-chart selections off the unit number that the current
        /// protocol rejects: 95 moves to 94, and 0 moves to 1. Each view's unit number is read back
        /// from its flag's label by keeping only the digit characters, so this relies on the label
        /// prefix having no digits.
        /// </summary>
        private void UpdateComboBoxDevSelected(Device device)
        {
            // An unavailable device has not been initialised, so its list views and flags may not
            // exist yet.
            if (!device.IsAvailable)
            {
                return;
            }

            switch (device.ComCheck.ComSet.Protocol)
            {
                case "Talvilio":
                    if (device.ListViews != null)
                    {
                        foreach (var item in device.ListViews)
                        {
                            if (item.IsVisible)
                            {
                                // Example: a label made of the prefix and "12" keeps "12" and
                                // parses to 12. If no digits remain, TryParse fails and eqIndex is
                                // 0.
                                ushort eqIndex = 0;
                                ushort.TryParse(new string(item.DevFlag.Content.Where(char.IsNumber).ToArray()), out eqIndex);
                                if (eqIndex == 95)
                                {
                                    // Under Talvilio, a list view on unit 95 is moved to unit 94,
                                    // the nearest number the protocol accepts.
                                    item.DevFlag = item.DevFlags[eqIndex - 1];
                                }
                            }
                        }
                    }
                    // The program chart holds its selection as a plain number, so the same
                    // protocol rule is applied to it directly.
                    if (device.TabProChartVisible)
                    {
                        if (device.ProGraphDevFlagSelected == 95)
                        {
                            device.ProGraphDevFlagSelected = 94;
                        }
                    }
                    
                    break;
                case "Modbus ASCII":
                case "Modbus RTU":
                    if (device.ListViews != null)
                    {
                        foreach (var item in device.ListViews)
                        {
                            if (item.IsVisible)
                            {
                                ushort eqIndex = 0;
                                ushort.TryParse(new string(item.DevFlag.Content.Where(char.IsNumber).ToArray()), out eqIndex);
                                if (eqIndex == 0)
                                {
                                    // Under Modbus, a view on unit 0 moves to unit 1, the same
                                    // unit that LoadDevConfig checks by default for these
                                    // protocols.
                                    item.DevFlag = item.DevFlags[eqIndex + 1];
                                }
                            }
                        }
                    }
                    
                    if (device.TabProChartVisible)
                    {
                        if (device.ProGraphDevFlagSelected == 0)
                        {
                            device.ProGraphDevFlagSelected = 1;
                        }
                    }
                    
                    break;
                // Unknown protocol names follow the same rule as the first case.
                default:
                    if (device.ListViews != null)
                    { 
                        foreach (var item in device.ListViews)
                        {
                            if (item.IsVisible)
                            {
                                ushort eqIndex = 0;
                                ushort.TryParse(new string(item.DevFlag.Content.Where(char.IsNumber).ToArray()), out eqIndex);
                                if (eqIndex == 95)
                                {
                                    item.DevFlag = item.DevFlags[eqIndex - 1];
                                }
                            }
                        }
                    }
                    if (device.TabProChartVisible)
                    {
                        if (device.ProGraphDevFlagSelected == 95)
                        {
                            device.ProGraphDevFlagSelected = 94;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Creates MaxEqCount unit flags, numbered 0 up to MaxEqCount−1 (0 to 16 for the listed
        /// models), each labelled with a resource prefix followed by its number. Each flag gets one
        /// handler that reacts to IsChecked, IsRequestUpdate, IsComErr and IsOnline. Several
        /// methods later get a flag's unit number back by parsing this label, so the label format
        /// is what ties a flag to its unit.
        /// </summary>
        private void InitDevFlag(Device device)
        {
            device.DevFlags = new ObservableCollection<DevFlag>();
            for (ushort i = 0; i < device.MaxEqCount; i++)
            {
#pragma warning disable CS8625
                DevFlag devFlagItem = new DevFlag();
                // The label is the only place the unit number is stored on the flag, and it is
                // parsed back wherever a number is needed.
                devFlagItem.Content = $"{Properties.Resources.ComSet_04}{i}";
                devFlagItem.IsChecked = false;
                devFlagItem.IsComErr = false;
                devFlagItem.IsVisible = true;
                // The handler is async. The probe runs on a worker thread, and the rest of the
                // handler resumes through the context captured when the change was raised.
                devFlagItem.PropertyChanged += async (s, e) =>
                {
                    if (s is DevFlag x)
                    {
                        if (e.PropertyName == nameof(DevFlag.IsChecked))
                        {
                            if (x.IsChecked)
                            {
                                // A probe is made only while the device is online. When offline,
                                // checking a unit only updates the counts below.
                                if (device.IsOnline)
                                {
                                    ushort eqIndex = 0;
                                    ushort.TryParse(new string(x.Content.Where(char.IsNumber).ToArray()), out eqIndex);
                                    // ConnectChk runs on the thread pool, so the raising thread is
                                    // not held during the probe.
                                    int chk = await Task.Run(() =>
                                    {
                                        return device.ComCheck.ConnectChk(eqIndex);
                                    });
                                    // Result 2 marks the unit as needing the read/write screen.
                                    // Result 1 and every other value are treated as a
                                    // communication error. Each path clears IsCanOnline.
                                    switch (chk)
                                    {
                                        case 1:
                                            x.IsCanOnline = false;
                                            // IsChecked is tested again because the user may have
                                            // unchecked the unit while the probe ran, and an
                                            // unchecked unit is not marked as faulty.
                                            if(x.IsChecked)
                                            {
                                                x.IsComErr = true;
                                            }
                                            
                                            break;
                                        case 2:
                                            x.IsRequestRW = true;
                                            x.IsCanOnline = false;
                                            break;
                                        default:
                                            //comErr
                                            x.IsCanOnline = false;
                                            if(x.IsChecked)
                                            {
                                                x.IsComErr = true;
                                            }
                                            
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                // Unchecking clears every status flag of the unit. Setting
                                // IsOnline to false also raises this handler's IsOnline branch,
                                // which clears the unit's monitor values.
                                x.IsOnline = false;
                                x.IsComErr = false;
                                x.IsCanOnline = false;
                                x.IsRequestRW = false;
                            }

                            // After every check change, the number of checked units is recounted:
                            // exactly one sets IsOneSelected, and one or more sets
                            // IsExistInstrument.
                            ushort checkedCount = 0;
                            foreach (var item in device.DevFlags)
                            {
                                if (item.IsChecked)
                                {
                                    checkedCount++;
                                }
                            }

                            // Example: with units 1 and 3 checked the count is 2, so IsOneSelected
                            // is false and IsExistInstrument is true. With no units checked, both
                            // are false.
                            if (checkedCount > 1 || checkedCount == 0)
                            {
                                device.IsOneSelected = false;
                            }
                            else
                            {
                                device.IsOneSelected = true;
                            }


                            if (checkedCount > 0)
                            {
                                device.IsExistInstrument = true;
                            }
                            else
                            {
                                device.IsExistInstrument = false;
                            }
                            // While the device is online, the read/write list is rebuilt from
                            // units that asked for it and have no error. When the new list changes
                            // IsShowRWScreen, the device handler in AllDevices opens or hides the
                            // dialog.
                            if (device.IsOnline)
                            {
                                var list = new ObservableCollection<DevFlag>();
                                foreach (var item in device.DevFlags)
                                {
                                    if (item.IsRequestRW && !item.IsComErr)
                                    {
                                        list.Add(item);
                                    }
                                }
                                device.DevFlagRW = list;
                                if (list.Count > 0)
                                {
                                    device.IsShowRWScreen = true;
                                }
                                else
                                {
                                    device.IsShowRWScreen = false;
                                }
                            }

                        }
                        else if (e.PropertyName == nameof(DevFlag.IsRequestUpdate))
                        {
                            // Passes the queued block-update items to the model's RequestUpdate
                            // for this unit, then clears the request. Clearing raises this handler
                            // again, but the false value makes that call do nothing.
                            if (x.IsRequestUpdate)
                            {
                                ushort eqIndex = 0;
                                ushort.TryParse(new string(x.Content.Where(char.IsNumber).ToArray()), out eqIndex);
                                RequestUpdateToDataBase(device, eqIndex);
                                x.IsRequestUpdate = false;
                            }
                        }
                        else if (e.PropertyName == nameof(DevFlag.IsComErr))
                        {
                            // An error forces the unit offline, and that change then runs the
                            // IsOnline branch.
                            if (x.IsComErr)
                            {
                                x.IsCanOnline = false;
                                x.IsOnline = false;
                            }
                        }
                        else if (e.PropertyName == nameof(DevFlag.IsOnline))
                        {
                            // Once graphs are set up, data logging is checked again on every
                            // online change of the unit.
                            if (device.TabGraphVisible && device.GraphInit)
                            {
                                device.CheckDataLog(x);
                            }

                            if (!x.IsOnline)
                            {
                                device.ClearMonitorValue(x);
                            }
                        }
                    }


                };
                device.DevFlags.Add(devFlagItem);
#pragma warning restore CS8625
            }
        }
        /// <summary>
        /// Creates MaxDisEq list views (16 for the listed models), all sharing the device's flag
        /// collection. The first DisEqCount views are visible and show units 0, 1, 2 and so on in
        /// order. With DisEqCount 1, view 0 shows unit 0 and views 1 to 15 are hidden with no unit.
        /// DevFlags needs at least DisEqCount entries.
        /// </summary>
        private void InitMain(Device device)
        {
            ObservableCollection<DataGridView> listViews = new();
            for (int i = 0; i < device.MaxDisEq; i++)
            {
                DataGridView dataGridView = new DataGridView();
                dataGridView.DevFlags = device.DevFlags;
                dataGridView.IsVisible = i < device.DisEqCount;
                if (dataGridView.IsVisible)
                {
                    // Hidden views keep a null DevFlag, and ListViewChange fills it in when a view
                    // is later shown.
                    dataGridView.DevFlag = device.DevFlags[i];
                }
                listViews.Add(dataGridView);
            }
            device.ListViews = listViews;
        }

        /// <summary>
        /// Applies this device's saved entry when exactly one exists, and otherwise falls through
        /// to the defaults. The return inside the inner try skips the defaults. An exception in the
        /// saved path is swallowed and also leads to the defaults, on top of whatever saved values
        /// were already applied.
        /// </summary>
        private void LoadDevConfig(Device device)
        {
            try
            {
                if (SystemConfig != null && SystemConfig.DevConfigs.Count > 0)
                {
                    try
                    {
                        // Single throws when no entry or more than one entry has this PRS, and the
                        // inner catch then sends control to the defaults below.
                        var itemDevConfig = SystemConfig.DevConfigs.Single(x => x.PRS == device.DevicePRS);
                        if (itemDevConfig != null)
                        {
                            device.IsAvailable = itemDevConfig.IsAvailable;
                            device.IsSelected = itemDevConfig.IsSelected;
                            device.DisEqCount = itemDevConfig.DisEqCount;
                            // A saved port that is not in the current port list is replaced by the
                            // first listed port. First throws on an empty list, and the inner
                            // catch turns that into the default path.
                            if (device.ComCheck.ComSet.PortList.IndexOf(itemDevConfig.ComSet.Port) == -1)
                            {
                                device.ComCheck.ComSet.Port = device.ComCheck.ComSet.PortList.First();
                            }
                            else
                            {
                                device.ComCheck.ComSet.Port = itemDevConfig.ComSet.Port;
                            }

                            device.ComCheck.ComSet.AllPortSelect = itemDevConfig.ComSet.AllPortSelect;
                            // Setting Protocol raises the ComSet handler from InitComm, since the
                            // device is available here. That handler reapplies the unit limits
                            // before the saved selections below are restored.
                            device.ComCheck.ComSet.Protocol = itemDevConfig.ComSet.Protocol;
                            device.ComCheck.ComSet.Speed = itemDevConfig.ComSet.Speed;
                            device.ComCheck.ComSet.Databit = itemDevConfig.ComSet.Databit;
                            device.ComCheck.ComSet.Parity = itemDevConfig.ComSet.Parity;
                            device.ComCheck.ComSet.Stopbit = itemDevConfig.ComSet.Stopbit;
                            device.ComCheck.ComSet.IsOnlineStart = itemDevConfig.ComSet.IsOnlineStart;
                            device.IsLoggingAutoStart = itemDevConfig.IsLoggingAutoStart;
                            device.IsGraphStart = itemDevConfig.IsGraphStart;
                            if (device.ActionVisible)
                            {
                                // Saved check states are restored index by index, so the saved
                                // array needs at least MaxEqCount entries. Each change raises that
                                // flag's handler, which probes the unit if the device is online.
                                for (int i = 0; i < device.MaxEqCount; i++)
                                {
                                    device.DevFlags[i].IsChecked = itemDevConfig.TaskBarEqIndexSelected[i];
                                }
                            }

                            if (Properties.Settings.Default.IsLicense)
                            {
                                if (device.TabMainVisible && device.DataGridVisible)
                                {
                                    // Each shown view gets the unit that was saved by number, and
                                    // the number indexes DevFlags directly: a saved 3 selects unit
                                    // 3.
                                    for (int i = 0; i < device.DisEqCount; i++)
                                    {
                                        var eqIndex = itemDevConfig.TabMainEqIndexSelected[i];
                                        device.ListViews[i].DevFlag = device.ListViews[i].DevFlags[eqIndex];
                                        device.ListViews[i].IsVisible = true;

                                    }
                                }
                                if (device.TabProChartVisible)
                                {
                                    device.ProGraphDevFlagSelected = itemDevConfig.TabProgramEqIndexSelected;
                                }

                            }

                            if (device.TabGraphVisible)
                            {
                                // The saved graph config sets how many lines LoadGraphConfig
                                // creates and how LoadSignalConfig fills them.
                                device.GraphConfig = itemDevConfig.GraphConfig;
                                LoadGraphConfig(device);
                            }

                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                    }

                }

                // Default path: the first unit the protocol accepts is checked, and views and
                // chart are set to match.
                if (device.ActionVisible)
                {
                    switch (device.ComCheck.ComSet.Protocol)
                    {
                        case "Talvilio":
                            // By default the first unit the protocol accepts is checked: 0 for
                            // Talvilio, 1 for Modbus.
                            device.DevFlags[0].IsChecked = true;
                            break;
                        case "Modbus ASCII":
                        case "Modbus RTU":
                            device.DevFlags[1].IsChecked = true;
                            break;
                        default:
                            device.DevFlags[0].IsChecked = true;
                            break;
                    }
                }

                if (Properties.Settings.Default.IsLicense)
                {
                    if (device.TabMainVisible && device.DataGridVisible)
                    {
                        // ListViewChange gives a unit to every shown view that has none yet.
                        ListViewChange(device);
                    }
                    if (device.TabProChartVisible)
                    {
                        switch (device.ComCheck.ComSet.Protocol)
                        {
                            case "Talvilio":
                                device.ProGraphDevFlagSelected = 0;
                                break;
                            case "Modbus ASCII":
                            case "Modbus RTU":
                                device.ProGraphDevFlagSelected = 1;
                                break;
                            default:
                                device.ProGraphDevFlagSelected = 0;
                                break;
                        }
                    }
                }

                // With no saved config, LoadGraphConfig falls back to counting the visible
                // signals.
                if (device.TabGraphVisible)
                {
                    LoadGraphConfig(device);
                }
            }
            catch (Exception ex)
            {
                // Reached only when the default path itself throws. The device then keeps whatever
                // state was built before the failure.
                Console.WriteLine("no device config");
            }
        }

        /// <summary>
        /// Creates one LineData for each saved line config, or, when nothing was saved, one for
        /// each visible entry of the first graph item group. Each line gets X and Y buffers of
        /// LineDataSize points and one product per unit, each pointing at that unit's flag and
        /// signal list. It runs only after InitGraph has set GraphInit. Example: with no saved
        /// config and 3 of 5 first-group entries visible, 3 lines with 17 products each are added.
        /// </summary>
        private void LoadGraphConfig(Device device)
        {
            int subGetLineNum()
            {
                int scCount = 0;
                // Counts the entries of the first group whose second element is true. First throws
                // if GraphItems is empty.
                foreach (var item in device.GraphItems.First())
                {
                    if (item.Item2)
                    {
                        scCount++;
                    }
                }
                return scCount;
            }

            if (device.TabGraphVisible && device.GraphInit)
            {
                int lineDatasCount = device.GraphConfig != null ? device.GraphConfig.LineConfigs.Count() : subGetLineNum();

                for (int i = 0; i < lineDatasCount; i++)
                {
                    LineData lineData = new LineData();
                    lineData.Products = new ObservableCollection<Product>();
                    lineData.SignalDataXY.X = new double[device.LineDataSize];
                    lineData.SignalDataXY.Y = new double[device.LineDataSize];

                    for (int j = 0; j < device.MaxEqCount; j++)
                    {
                        Product product = new();
                        product.DevFlag = device.DevFlags[j];
                        // ProSignalListDef is indexed here by unit number, and InitSign creates
                        // one list per GraphItems group, so GraphItems needs at least MaxEqCount
                        // groups.
                        product.LineSignals = device.ProSignalListDef[j];
                        lineData.Products.Add(product);
                    }
                    device.LineDatas.Add(lineData);
                }
                // Products exist only now, so signal selection has to come after the lines are
                // built.
                LoadSignalConfig(device);
            }
        }
        /// <summary>
        /// Chooses the product and signal shown on each line. With a saved config, line i takes its
        /// display, colour and axis settings from config i, finds its product by unit label and its
        /// signal by name. Lines past the saved count, or every line when nothing was saved, get
        /// the default choice.
        /// </summary>
        private void LoadSignalConfig(Device device)
        {
            void subSetDefaultProduct(LineData lineData, int index)
            {
                try
                {
                    if (lineData.Products == null)
                    {
                        return;
                    }
                    foreach (var product in lineData.Products)
                    {
                        if (product.DevFlag.IsChecked && product.LineSignals != null)
                        {
                            product.CurrentLineSignal = product.LineSignals[index];
                            lineData.CurrentProduct = product;
                            break;
                        }
                    }
                }

                catch (Exception ex)
                {
                }
            }
            try
            {
                foreach (var (item, index) in device.LineDatas.Select((item, index) => (item, index)))
                {
                    if (device.GraphConfig != null)
                    {
                        // This is set on every pass, and every pass writes the same value.
                        device.CycleItemSelectedIndex = device.GraphConfig.CycleLogIndex;
                        if (index < device.GraphConfig.LineConfigs.Count)
                        {
                            LineConfig config = device.GraphConfig.LineConfigs[index];
                            item.IsDisplay = config.IsDisplay;
                            item.ColorCode = config.ColorCode;
                            item.IsRightAxes = config.IsRightAxes;
                            if (item.Products != null)
                            {
                                foreach (var product in item.Products)
                                {
                                    // Only the first product whose label matches is searched. The
                                    // outer break stops the search even when no signal name
                                    // matched, and the line then keeps its current product.
                                    if (product.DevFlag.Content != null &&
                                        product.DevFlag.Content.Equals(config.ProductName) && product.LineSignals != null)
                                    {
                                        foreach (var signal in product.LineSignals)
                                        {
                                            if (signal.DataInfo != null && signal.DataInfo.Name.Equals(config.LineSignalname))
                                            {
                                                product.CurrentLineSignal = signal;
                                                item.CurrentProduct = product;
                                                break;
                                            }
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            subSetDefaultProduct(item, index);
                        }
                    }
                    else
                    {
                        // IntPtr.Size is 8 in a 64-bit process, so the default cycle index there
                        // is 9, and 0 otherwise.
                        if (IntPtr.Size > 4)
                        {
                            device.CycleItemSelectedIndex = 9;
                        }
                        else
                        {
                            device.CycleItemSelectedIndex = 0;
                        }
                        subSetDefaultProduct(item, index);
                    }
                }
            }
            catch (Exception ex)
            { }
        }
        /// <summary>
        /// Runs once per device, guarded by GraphInit. It loads the model's graph item groups,
        /// makes sure the folders exist and builds one signal list per group, and only then sets
        /// GraphInit so that LoadGraphConfig sees the data ready.
        /// </summary>
        private void InitGraph(Device device)
        {
            if (device.TabGraphVisible && !device.GraphInit)
            {
                device.LineDatas = new ObservableCollection<LineData>();
                device.ProSignalListDef = new ObservableCollection<ObservableCollection<LineSignal>>();
                switch (device.DevicePRS)
                {
                    case (int)MIVEVEL_PRSCode.RICUA:
                        device.GraphItems = RICUA.GetGraphItems();
                        break;
                    case (int)MIVEVEL_PRSCode.RICUD:
                        device.GraphItems = RICUD.GetGraphItems();
                        break;
                    case (int)MIVEVEL_PRSCode.QPM1:
                        device.GraphItems = QPM1.GetGraphItems();
                        break;
                }

                InitPath(device);
                InitSign(device);
                device.GraphInit = true;
            }
        }

        /// <summary>
        /// Makes sure three folders exist: a log display root under Documents, a per-device
        /// application folder under roaming application data, and a per-device Logging folder under
        /// Documents. Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        private void InitPath(Device device)
        {
            var myDocumentPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TALVILIO LORBEVIO");
            var appDocumentPath = Path.Combine(myDocumentPath, "SWC-RIOx01M_V101");
            device.LogDirPathDisplay = appDocumentPath;
            if (!Directory.Exists(device.LogDirPathDisplay))
            {
                Directory.CreateDirectory(device.LogDirPathDisplay);
            }

            var localAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALVILIO LORBEVIO");
            var appLocalDataPath = Path.Combine(localAppDataPath, "SWC-RIOx01M_V101");
            device.AppDirPath = Path.Combine(appLocalDataPath, device.Name);



            if (!Directory.Exists(device.AppDirPath))
            {
                Directory.CreateDirectory(device.AppDirPath);
            }


            device.LogDirPath = Path.Combine(myDocumentPath, "SWC-RIOx01M_V101", device.Name, "Logging");
            if (!Directory.Exists(device.LogDirPath))
            {
                Directory.CreateDirectory(device.LogDirPath);
            }
        }

        /// <summary>
        /// 信号データ初期化処理
        /// </summary>
        private void InitSign(Device device)
        {
            // Each group becomes one signal list, and group i ends up at ProSignalListDef[i]. Each
            // entry takes its Id from its position, its title and data from the first tuple
            // element, and its visibility from the second.
            for (int i = 0; i < device.GraphItems.Count; i++)
            {
                var signals = device.GraphItems[i];
                var lineSignals = new ObservableCollection<LineSignal>();
                for (int j = 0; j < signals.Count; j++)
                {
                    var signal = signals[j];
                    var lineSignal = new LineSignal() { Id = j, LeftAxesTitle = signal.Item1.Name, DataInfo = signal.Item1, IsVisible = signal.Item2 };
                    lineSignals.Add(lineSignal);
                }
                device.ProSignalListDef.Add(lineSignals);
            }
        }
        /// <summary>
        /// Builds the device list, attaches one property handler per device, then sets IsAvailable
        /// from the saved entry. The handler is attached first, so a saved true raises the change
        /// and runs GetDeviceDetails during construction.
        /// </summary>
        private IEnumerable<Device> AllDevices()
        {
            Company company = AllCompanies();
            ListDevices = company.Devices;
            foreach (Device device in company.Devices)
            {
                device.PropertyChanged += (s, e) =>
                {
                    // A new DisEqCount shows or hides list views and fills newly shown ones.
                    if (e.PropertyName == nameof(device.DisEqCount))
                    {
                        Console.WriteLine(nameof(device.DisEqCount));
                        ListViewChange(device);
                    }
                    else if (e.PropertyName == nameof(device.TreeNode))
                    {
                        Console.WriteLine(nameof(device.TreeNode) + device.TreeNode.Name);
                        TreeNodeChanged(device);
                    }
                    else if (e.PropertyName == nameof(device.IsAvailable))
                    {
                        Console.WriteLine(nameof(device.IsAvailable));
                        // Turning availability on initialises the device once. Turning it off only
                        // forces the device offline.
                        GetDeviceDetails(device);
                    }
                    else if (e.PropertyName == nameof(device.IsOnline))
                    {
                        Console.WriteLine(nameof(device.IsOnline));
                    }
                    else if (e.PropertyName == nameof(device.IsGraphStart))
                    {
                        Console.WriteLine(nameof(device.IsGraphStart));
                        if(device.TabGraphVisible && device.GraphInit)
                        {
                            foreach (var devFlag in device.DevFlags)
                            {
                                device.CheckDataLog(devFlag);
                            }
                        }

                    }
                    else if (e.PropertyName == nameof(device.IsShowRWScreen))
                    {
                        // Both true and false go to ShowRWDialog, which shows or hides the screen
                        // to match.
                        ShowRWDialog(device);
                    }
                    else if (e.PropertyName == nameof(device.IsInitPlc))
                    {
                        // SIF items get the request handler only after PLC initialisation. Each
                        // further switch to true attaches the handler again.
                        if (device.IsInitPlc)
                        {
                            foreach (var item in device.ComCheck.SifCommonInfos)
                            {
                                item.PropertyChanged += ItemCommonInfo_PropertyChanged;
                            }
                        }
                    }
                };
                try
                {
                    if (SystemConfig != null)
                    {
                        // Single throws for a missing or duplicate entry. With a null SystemConfig
                        // nothing is set, and the device stays unavailable.
                        var itemDevConfig = SystemConfig.DevConfigs.Single(x => x.PRS == device.DevicePRS);
                        if (itemDevConfig != null)
                        {
                            device.IsAvailable = itemDevConfig.IsAvailable;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("no device config");
                }
            }
            return ListDevices;
        }

        /// <summary>
        /// Shows the first DisEqCount views and hides the rest, clearing their unit. A newly shown
        /// view with no unit gets the first visible unit not already used by a shown view, or unit
        /// 0 if there is none. Counts outside MinDisEq to MaxDisEq are ignored. Example: with views
        /// on units 0 and 1 and DisEqCount raised to 3, view 2 gets unit 2, or unit 3 if unit 2 is
        /// hidden.
        /// </summary>
        private void ListViewChange(Device device)
        {
            DevFlag subCreateDevFlag()
            {
                //Create DevFlag
                List<DevFlag> devFlags = new List<DevFlag>();

                for (int i = 0; i < device.DisEqCount; i++)
                {
                    if (device.ListViews[i].DevFlag != null)
                    {
                        devFlags.Add(device.ListViews[i].DevFlag);
                    }
                }

                foreach (var devFlag in device.DevFlags)
                {
                    if (devFlag.IsVisible && devFlags.IndexOf(devFlag) == -1)
                    {
                        return devFlag;
                    }
                }
                // Falls back to unit 0 when every visible unit is already in use, so two views can
                // then show the same unit.
                return device.DevFlags[0];
            }

            if (device.DisEqCount > device.MaxDisEq || device.DisEqCount < device.MinDisEq)
            {
                return;
            }

            for (int i = 0; i < device.ListViews.Count; i++)
            {
                if (i < device.DisEqCount)
                {
                    device.ListViews[i].IsVisible = true;
                    if (device.ListViews[i].DevFlag == null)
                    {
                        device.ListViews[i].DevFlag = subCreateDevFlag();
                    }
                }
                else
                {
                    device.ListViews[i].IsVisible = false;
                    device.ListViews[i].DevFlag = null;
                }

                // Only the first view shows names, whatever the count.
                if (i > 0)
                {
                    device.ListViews[i].IsShowName = false;
                }
            }
        }

        /// <summary>
        /// Queued on the UI dispatcher at Loaded priority, so it runs after work already queued at
        /// higher priority. It then clears the active device's explanation and points every list
        /// view, hidden ones included, at the selected node's items.
        /// </summary>
        private void TreeNodeChanged(Device device)
        {
            Console.WriteLine("TreeNodeChanged");
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (ActiveDevice != null)
                {
                    ActiveDevice.Explanation = string.Empty;
                }
                foreach (var item in device.ListViews)
                {
                    item.CommonInfos = device.TreeNode.Items;
                }
            }));
        }

        /// <summary>
        /// The order matters. Flags must exist before InitComm clears them and InitMain assigns
        /// them. Communication tables must exist before LoadDevConfig restores ports. Graph data
        /// must exist before LoadDevConfig fills lines. The two protocol fixes run last so they fit
        /// the restored protocol. _initialized is set only at the end, so a throw on the way leaves
        /// it false.
        /// </summary>
        private void GetDeviceDetails(Device device)
        {
            if (device.IsAvailable)
            {
                if (!device._initialized)
                {
                    InitDevFlag(device);
                    InitComm(device);
                    InitMain(device);
                    InitGraph(device);
                    LoadDevConfig(device);
                    UpdateDevFlag(device);
                    UpdateComboBoxDevSelected(device);
                    device._initialized = true;
                }
            }
            else
            {
                // Making a device unavailable only takes it offline. Its built flags, views and
                // graph data stay.
                device.IsOnline = false;
            }
        }

        /// <summary>
        /// Only RequestToProduct changes start an edit. Changes to other item properties are
        /// ignored.
        /// </summary>
        private void ItemCommonInfo_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (sender is ItemCommonInfo item)
            {
                if (e.PropertyName == nameof(ItemCommonInfo.RequestToProduct))
                {
                    RequestSetting(item);
                }
            }
        }

        /// <summary>
        /// Acts only when bit 0x01 is set, and clears it first. Next, bit 0x02 (also cleared) opens
        /// the ten-key pad; otherwise bit 0x08 writes directly as a block; otherwise the keyboard
        /// path runs. Example: 0x03 becomes 0x00 and opens the pad. Because 0x01 is cleared first,
        /// the property change raised by these writes comes back here and finds nothing to do.
        /// </summary>
        private async void RequestSetting(ItemCommonInfo item)
        {
            if ((item.RequestToProduct & 0x01) == 0x01)
            {
                item.RequestToProduct &= ~0x01;
                if ((item.RequestToProduct & 0x02) == 0x02)
                {
                    item.RequestToProduct &= ~0x02;
                    TenkeySetting(item);
                }
                else if ((item.RequestToProduct & 0x08) == 0x08)
                {//virtual key from main item 
                    await SettingValue(item, true);
                }
                else
                {
                    KeyBoardSetting(item);
                }
            }
        }


        /// <summary>
        /// Shows the ten-key pad in the shared dialog on the UI dispatcher, and _dialog_Set_Closing
        /// handles the result. Removing each handler before adding it keeps only one copy attached
        /// across repeated shows.
        /// </summary>
        private void TenkeySetting(ItemCommonInfo item)
        {
#pragma warning disable CS4014
            Application.Current.Dispatcher.BeginInvoke(async () =>
            {
                TenKey tenkey = new TenKey(item);

                CancellationToken cancellationToken = new CancellationToken();

                _dialog.SetCurrentValue(ContentDialog.TitleProperty, Properties.Resources.tenKeyTittle);
                _dialog.Content = tenkey;

                _dialog.SecondaryButtonText = Properties.Resources.tenKeyButtonOK;
                _dialog.IsSecondaryButtonEnabled = true;
                _dialog.CloseButtonAppearance = ControlAppearance.Secondary;
                _dialog.SetCurrentValue(ContentDialog.CloseButtonTextProperty, Properties.Resources.tenKeyButtonCancel);
                _dialog.Closing -= _dialog_Set_Closing;
                _dialog.Closing += _dialog_Set_Closing;
                tenkey.PreviewKeyDown -= Tenkey_PreviewKeyDown;
                tenkey.PreviewKeyDown += Tenkey_PreviewKeyDown;
                await _dialog.ShowAsync(cancellationToken);
            });
#pragma warning restore CS4014
        }

        /// <summary>
        /// Runs when the pad closes. On the OK (secondary) result it formats the entered value and,
        /// if that differs from the stored value, builds the value and writes it. It sets Cancel
        /// and refocuses the input when the write returns a positive code or the value cannot be
        /// built. An unchanged value sets RequestToProduct to 4. Any other button just finishes the
        /// setting.
        /// </summary>
        private async void _dialog_Set_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (sender.Content is TenKey tenkey)
            {
                if (args.Result == ContentDialogResult.Secondary)
                {
                    var item = tenkey.ViewModel.Item;

                    var valueSet = tenkey.ViewModel.ValueSet;

                    // Example: with DecimalPoint 2, an entry of 1234 is shown as "12.34". NaN
                    // leaves the display empty.
                    if (!double.IsNaN(valueSet))
                    {
                        item.DisplayValue = CustomFormatter(item.DecimalPoint, valueSet);
                    }
                    else
                    {
                        item.DisplayValue = string.Empty;
                    }
                    item.StrHexValue = string.Empty;
                    item.DataNo = 0;

                    // The item's stored raw Value is compared with the entered number, and only a
                    // difference leads to a write.
                    if (item.Value != valueSet)
                    {
                        if (ActiveDevice.MakeValueSet(item, item))
                        {
                            int ret = (int)await SettingValue(item);
                            if (ret > 0)
                            {
                                //was changed
                                tenkey.ViewModel.TextBoxInput.Focus();
                                args.Cancel = true;
                            }
                            else
                            {
                                //set not edited
                                SettingComplete();
                            }
                        }
                        else
                        {
                            //set abnormal
                            tenkey.ViewModel.TextBoxInput.Focus();
                            args.Cancel = true;
                        }
                    }
                    else
                    {
                        //clear not edited
                        item.RequestToProduct = 4;
                        SettingComplete();
                    }
                }
                else
                {
                    SettingComplete();
                }
            }
        }

        /// <summary>
        /// Enter closes the pad as if OK were pressed, so the same closing handler runs. Handled
        /// stops the key from reaching other handlers.
        /// </summary>
        private void Tenkey_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                e.Handled = true;
                _dialog.Hide(ContentDialogResult.Secondary);
            }
        }

        /// <summary>
        /// Runs on the UI dispatcher. When the screen is wanted and a listed unit requests
        /// read/write, it rehosts the shared dialog in the main window's named presenter, then
        /// shows the read/write view for the device. Otherwise it hides the dialog with the
        /// secondary result.
        /// </summary>
        private void ShowRWDialog(Device device)
        {
#pragma warning disable CS4014
            Application.Current.Dispatcher.BeginInvoke(async () =>
            {
                if (device.IsShowRWScreen)
                {
                    if (device.DevFlagRW != null)
                    {
                        foreach (var item in device.DevFlagRW)
                        {
                            if (item.IsRequestRW)
                            {
                                // If the presenter is not found, _dialog keeps its earlier host
                                // and is shown there.
                                if
                                (Application.Current.MainWindow.FindName("RootContentDialogPresenter") is not ContentPresenter contentPresenter)
                                    break;
                                SetContentPresenter(contentPresenter);
                                break;
                            }

                        }
                    }
                    // A new read/write view is built for each show and bound to this device, and
                    // the closing handler reads the device back from it.
                    ReadWrite readWrite = new ReadWrite();
                    readWrite.ViewModel.ActiveDevice = device;

                    CancellationToken cancellationToken = new CancellationToken();

                    _dialog.SetCurrentValue(ContentDialog.TitleProperty, $"{device.Name}:\r\n{Properties.Resources.Action_Title}");
                    _dialog.Content = readWrite;
                    _dialog.IsSecondaryButtonEnabled = false;
                    _dialog.CloseButtonAppearance = ControlAppearance.Primary;
                    _dialog.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    _dialog.SetCurrentValue(ContentDialog.CloseButtonTextProperty, Properties.Resources.PasswordSet_001_btnCancel);
                    _dialog.Closing -= _dialog_RW_Closing;
                    _dialog.Closing += _dialog_RW_Closing;


                    await _dialog.ShowAsync(cancellationToken);
                }
                else
                {
                    _dialog.Hide(ContentDialogResult.Secondary);
                }
            });
#pragma warning restore CS4014
        }

        /// <summary>
        /// Closing goes ahead only when the device's CloseRWDialog returns true; otherwise Cancel
        /// keeps the screen. After a close while online, units that had asked for read/write are
        /// unchecked, and their handlers then clear their flags and rebuild DevFlagRW.
        /// </summary>
        private void _dialog_RW_Closing(ContentDialog sender, ContentDialogClosingEventArgs args)
        {
            if (sender.Content is ReadWrite readWrite)
            {
                Device device = readWrite.ViewModel.ActiveDevice;
                if (device != null)
                {
                    if (device.CloseRWDialog())
                    {
                        if (device.IsOnline)
                        {
                            foreach (var item in device.DevFlagRW)
                            {
                                if(item.IsRequestRW)
                                {
                                    item.IsChecked = false;
                                }
                            }
                        }

                    }
                    else
                    {
                        args.Cancel = true;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the hex buffer and word count, lets the active device build them from the item,
        /// and writes only when the built value differs from Value. An unchanged value sets bit
        /// 0x04 without writing. The text box is refocused in every outcome except a write result
        /// of zero or below.
        /// </summary>
        private async void KeyBoardSetting(ItemCommonInfo item)
        {
            item.StrHexValue = String.Empty;
            item.DataNo = 0;
            if (ActiveDevice.MakeValueSet(item, item))
            {
                if (item.Value != API.ConvHexToInt(item.StrHexValue))
                {
                    //write request item
                    int ret = (int)await SettingValue(item);
                    if (ret > 0)
                    {
                        //was changed
                        ErrorSettingComplete();
                    }

                }
                else
                {
                    //not exist edited
                    item.RequestToProduct |= 0x04;
                    ErrorSettingComplete();
                }
            }
            else
            {
                //set abnormal
                ErrorSettingComplete();
            }
        }

        /// <summary>
        /// Validates the item and gets a write timeout from the model class. It then either writes
        /// to the unit or, when the unit cannot take the write, stores the new words into the
        /// matching local items. After an OK result it asks the model for related items to read
        /// back and queues them for a database update. An unknown PRS returns NG with the default
        /// timeout of 100.
        /// </summary>
        public async Task<Ecst> SettingValue(ItemCommonInfo item, bool isBlockSet = false)
        {
            Ecst ResultW = Ecst.NG;
            Int16 maxTimeOut = 100;
            switch (ActiveDevice.DevicePRS)
            {
                case (int)MIVEVEL_PRSCode.RICUA:
                    ResultW = RICUA.CheckSetting(item);
                    maxTimeOut = RICUA.CheckWriteTimeOut(item);
                    break;
                case (int)MIVEVEL_PRSCode.RICUD:
                    ResultW = RICUD.CheckSetting(item);
                    maxTimeOut = RICUD.CheckWriteTimeOut(item);
                    break;
                case (int)MIVEVEL_PRSCode.QPM1:
                    ResultW = QPM1.CheckSetting(item);
                    maxTimeOut = QPM1.CheckWriteTimeOut(item);
                    break;
            }

            // The first four characters of Address are read as hex, so the address "0010H" gives
            // 16. Addresses shorter than four characters throw.
            int address = Convert.ToInt32(item.Address.Substring(0, 4), 16);
            var ioAdd = item.Instrument;
            // Instrument is the unit number and indexes DevFlags directly, so it must be below
            // MaxEqCount.
            var devFlag = ActiveDevice.DevFlags[ioAdd];
            if (ResultW == Ecst.OK)
            {
                // Writes to the unit when three things hold: the unit is online or the request
                // came from a main-item virtual key (0x08), the unit has no communication error,
                // and bit 0x10 is clear. Bit 0x10 always forces the local path.
                if ((devFlag.IsOnline || ((item.RequestToProduct & 0x08) == 0x08))
                    && !devFlag.IsComErr && ((item.RequestToProduct & 0x10) != 0x10))
                {
                    if ((item.RequestToProduct & 0x08) == 0x08)
                    {
                        item.RequestToProduct &= ~0x08;
                    }
                    //do normal item O.K.
                    ResultW = ActiveDevice.ComCheck.OneItemWrite(item, item.DataNo, item.StrHexValue, isBlockSet, maxTimeOut);
                }
                else
                {
                    if ((item.RequestToProduct & 0x10) == 0x10)
                    {
                        item.RequestToProduct &= ~0x10;
                    }
                    // Local path: each of DataNo words is taken from StrHexValue, four hex
                    // characters per word, and stored into the item at the next address of the
                    // same unit. Example: base 0x0010, DataNo 2 and hex "00010002" store 1 at
                    // 0010H and 2 at 0011H. A failed lookup or short string is swallowed for that
                    // word.
                    for (UInt16 i = 0; i < item.DataNo; i++)
                    {
                        try
                        {
                            int ioaddress = address + i;

                            string getAddress = string.Format("{0:X4}H", ioaddress);
                            var fillItem = ActiveDevice.ComCheck.AllCommon.Single(x => x.Instrument == ioAdd && x.Address == getAddress);
                            if (fillItem != null)
                            {
                                Int16 DataWH, DataWL;
                                // ValueType 7 joins two words, high then low, into one 32-bit
                                // value and skips the next address. Example: words 0x0001 and
                                // 0x0002 give 0x00010002. The low word is cast to ushort so its
                                // sign does not spill into the high half.
                                if (fillItem.ValueType == 7)
                                {
                                    DataWH = (short)API.ConvHexToInt(item.StrHexValue.Substring((i * 4), 4));
                                    DataWL = (short)API.ConvHexToInt(item.StrHexValue.Substring(((i + 1) * 4), 4));
                                    fillItem.Value = (uint)((DataWH << 16) + (ushort)DataWL);
                                    i++;
                                }
                                else
                                {
                                    var _DataW = (short)API.ConvHexToInt(item.StrHexValue.Substring((i * 4), 4));
                                    // Types 2 and 8 take the word as unsigned, so FFFF gives
                                    // 65535. Other types keep it signed, so FFFF gives −1.
                                    if (fillItem.ValueType == 2 || fillItem.ValueType == 8)
                                    {
                                        fillItem.Value = (ushort)_DataW;
                                    }
                                    else
                                    {
                                        fillItem.Value = _DataW;
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }

                // Follow-up reads are skipped for units that are waiting for the read/write
                // screen.
                if (ResultW == Ecst.OK && !devFlag.IsRequestRW)
                {
                    var items = RequestItemsFromDatabase(ActiveDevice, item);
                    if (items.Count > 0)
                    {
                        if (ActiveDevice.IsOnline)
                        {
                            // While online, the related items are read now, and CloseRWDialog is
                            // called once that read ends. ContinueWith with default options runs
                            // whether the read succeeded or failed.
                            await ActiveDevice.ReadNormalItems(items, item.Instrument).ContinueWith((a) =>
                            {//request block items
                                ActiveDevice.CloseRWDialog();
                            });

                        }

                        ActiveDevice.ComCheck.BlockUpdateItems = items;
                        // The items are stored before the flag is set, because setting
                        // IsRequestUpdate raises the unit's handler, which passes BlockUpdateItems
                        // to RequestUpdate right away.
                        devFlag.IsRequestUpdate = true;
                    }
                }
            }
            return ResultW;
        }

        /// <summary>
        /// Scales by 10 to the power pos and formats with pos decimals, using the current culture's
        /// separator. Example: pos 2 and 1234 give "12.34". With pos 0 there is no scaling, and
        /// Math.Round rounds halves to even, so 2.5 gives "2". A pos outside 0 to 5, NaN or
        /// long.MinValue gives an empty string.
        /// </summary>
        private string CustomFormatter(int pos, double value)
        {
            if (double.IsNaN(value) || (value == long.MinValue))
            {
                return string.Empty;
            }
            double newValue = value / Math.Pow(10, pos);
            if (pos == 0)
            {
                return Math.Round(newValue, 0).ToString();
            }
            if (pos == 1)
            {
                return string.Format("{0:0.0}", newValue);
            }
            if (pos == 2)
            {
                return string.Format("{0:0.00}", newValue);
            }
            if (pos == 3)
            {
                return string.Format("{0:0.000}", newValue);
            }
            if (pos == 4)
            {
                return string.Format("{0:0.0000}", newValue);
            }
            if (pos == 5)
            {
                return string.Format("{0:0.00000}", newValue);
            }
            return string.Empty;
        }

        /// <summary>
        /// Returns the model's list of items related to a changed item. An unknown PRS gives an
        /// empty list, so SettingValue skips the follow-up.
        /// </summary>
        private List<(string, ushort, Int16)> RequestItemsFromDatabase(Device device, ItemCommonInfo item)
        {
            List<(string, ushort, Int16)> list = new();
            switch (device.DevicePRS)
            {
                case (int)MIVEVEL_PRSCode.RICUA:
                    list = RICUA.RequestUpdateItems(item);
                    break;
                case (int)MIVEVEL_PRSCode.RICUD:
                    list = RICUD.RequestUpdateItems(item);
                    break;
                case (int)MIVEVEL_PRSCode.QPM1:
                    list = QPM1.RequestUpdateItems(item);
                    break;
            }
            return list;
        }
        /// <summary>
        /// Invoke runs the update on the UI dispatcher and blocks the caller until it finishes. It
        /// is called from the unit flag handler after the items have been queued.
        /// </summary>
        private void RequestUpdateToDataBase(Device device, ushort EqNo)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                switch (device.DevicePRS)
                {
                    case (int)MIVEVEL_PRSCode.RICUA:
                        RICUA.RequestUpdate(device.ComCheck.BlockUpdateItems, EqNo);
                        break;
                    case (int)MIVEVEL_PRSCode.RICUD:
                        RICUD.RequestUpdate(device.ComCheck.BlockUpdateItems, EqNo);
                        break;
                    case (int)MIVEVEL_PRSCode.QPM1:
                        QPM1.RequestUpdate(device.ComCheck.BlockUpdateItems, EqNo);
                        break;
                }
            }));
        }
        /// <summary>
        /// The three devices share the same layout and differ only in name and PRS. Each has 17
        /// units and 1 to 16 list views, shows one view to start with, and starts unavailable, so
        /// initialisation waits until IsAvailable turns true.
        /// </summary>
        private static Company AllCompanies()
        {
            return new Company
            {
                CompanyID = "",
                CompanyName = "Talvilio",
                ContactName = "",
                ContactTitle = "",
                Address = "",
                City = "Osaka",
                PostalCode = "12209",
                Country = "Japan",
                Phone = "000-0000001",
                Fax = "000-0000002",
                Devices = new List<Device>()
                {
                    new()
                    {
                        Name = "RI-C□-2A",
                        DevicePRS = (ushort)MIVEVEL_PRSCode.RICUA,
                        SymbolCode = (Wpf.Ui.Controls.SymbolRegular)0xE4AD,
                        TaskBarVisible = true,
                        TreeViewVisible = true,
                        TabControlVisible = true,
                        TabMainVisible = true,
                        TabProChartVisible = true,
                        TabGraphVisible = true,
                        ProChartVisible = false,
                        MonitorVisible = true,
                        MaxEqCount = 17,
                        MinDisEq = 1,
                        MaxDisEq = 16,
                        DisEqCount = 1,
                        IsAvailable = false,

                    },
                    new()
                    {
                        Name = "RI-C□-D",
                        DevicePRS = (ushort)MIVEVEL_PRSCode.RICUD,
                        SymbolCode = (Wpf.Ui.Controls.SymbolRegular)0xE4AD,
                        TaskBarVisible = true,
                        TreeViewVisible = true,
                        TabControlVisible = true,
                        TabMainVisible = true,
                        TabProChartVisible = true,
                        TabGraphVisible = true,
                        ProChartVisible = false,
                        MonitorVisible = true,
                        MaxEqCount = 17,
                        MinDisEq = 1,
                        MaxDisEq = 16,
                        DisEqCount = 1,
                        IsAvailable = false,

                    },
                    new()
                    {
                        Name = "QPM1",
                        DevicePRS = (ushort)MIVEVEL_PRSCode.QPM1,
                        SymbolCode = (Wpf.Ui.Controls.SymbolRegular)0xE4AD,
                        TaskBarVisible = true,
                        TreeViewVisible = true,
                        TabControlVisible = true,
                        TabMainVisible = true,
                        TabProChartVisible = true,
                        TabGraphVisible = true,
                        ProChartVisible = false,
                        MonitorVisible = true,
                        MaxEqCount = 17,
                        MinDisEq = 1,
                        MaxDisEq = 16,
                        DisEqCount = 1,
                        IsAvailable = false,

                    },
                }
            };
        }

        /// <summary>
        /// Awaiting an already completed task continues at once without yielding, so the method
        /// returns a finished task and the constructor's .Result does not wait.
        /// </summary>
        private async Task<IEnumerable<Device>> InitDeviceSupportAsync()
        {
            //Get all device to set up the data
            await Task.CompletedTask; /* simulate sync operation */
            return AllDevices();
        }
        public IEnumerable<Device> GetDevices()
        {
            return ListDevices;
        }

        /// <summary>
        /// Returns the device it just stored, so a caller can use the result inline.
        /// </summary>
        public Device ChangeActiveDevice(Device activeDevice)
        {
            return ActiveDevice = activeDevice;
        }

        public Device GetActiveDevice() { return ActiveDevice; }

        /// <summary>
        /// Rebuilds SystemConfig on a worker thread from available devices only, and serialises it
        /// to System.xml, replacing the earlier file. A device that is unavailable when saving has
        /// no entry, so AllDevices leaves it unavailable on the next start.
        /// </summary>
        public async Task SetSystemConfig()
        {
            await Task.Run(() =>
            {
                SystemConfig = new SystemConfig();
                SystemConfig.DevConfigs = new ObservableCollection<DevConfig>();
                // The current theme is saved so that GetSystemConfig can apply it at the next
                // start.
                SystemConfig.CurrentTheme = Wpf.Ui.Appearance.ApplicationThemeManager.GetAppTheme();
                foreach (var device in ListDevices)
                {
                    if (device.IsAvailable)
                    {
                        DevConfig config = new DevConfig();
                        config.PRS = device.DevicePRS;
                        config.IsAvailable = device.IsAvailable;
                        config.IsSelected = device.IsSelected;
                        config.IsLoggingAutoStart = device.IsLoggingAutoStart;
                        config.IsGraphStart = device.IsGraphStart;
                        config.ComSet = new ComConfig()
                        {
                            Port = device.ComCheck.ComSet.Port,
                            AllPortSelect = device.ComCheck.ComSet.AllPortSelect,
                            Protocol = device.ComCheck.ComSet.Protocol,
                            Speed = device.ComCheck.ComSet.Speed,
                            Databit = device.ComCheck.ComSet.Databit,
                            Parity = device.ComCheck.ComSet.Parity,
                            Stopbit = device.ComCheck.ComSet.Stopbit,
                            IsOnlineStart = device.ComCheck.ComSet.IsOnlineStart,
                        };
                        config.DisEqCount = device.DisEqCount;
                        // One bool per unit. LoadDevConfig reads them back index by index into the
                        // flags' check states.
                        config.TaskBarEqIndexSelected = new bool[device.MaxEqCount];
                        for (int i = 0; i < device.MaxEqCount; i++)
                        {
                            config.TaskBarEqIndexSelected[i] = device.DevFlags[i].IsChecked;
                        }

                        // The array is sized for all MaxDisEq views, but only the first DisEqCount
                        // entries are filled; the rest stay 0. A view with no unit also leaves 0.
                        config.TabMainEqIndexSelected = new ushort[device.MaxDisEq];
                        for (int i = 0; i < device.DisEqCount; i++)
                        {
                            ushort eqIndex = 0;
                            var item = device.ListViews[i].DevFlag;
                            if(item != null)
                            {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                                // The unit number comes back from the flag's label by keeping its
                                // digits, the same way UpdateComboBoxDevSelected reads it.
                                ushort.TryParse(new string(item.Content.Where(char.IsNumber).ToArray()), out eqIndex);
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                                config.TabMainEqIndexSelected[i] = eqIndex;
                            }
                        }

                        if (device.TabProChartVisible)
                        {
                            config.TabProgramEqIndexSelected = device.ProGraphDevFlagSelected;
                        }


                        if (device.TabGraphVisible)
                        {
                            MakeGraphConfig(config, device);
                        }
                        SystemConfig.DevConfigs.Add(config);
                    }
                }
                var localAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALVILIO LORBEVIO");
                var appLocalDataPath = Path.Combine(localAppDataPath, "SWC-RIOx01M_V101");
                if (!Directory.Exists(appLocalDataPath))
                {
                    Directory.CreateDirectory(appLocalDataPath);
                }

                // The folder is created first because serialising to a path needs its folder to
                // exist.
                XmlSerializerService.SerializeToXml<SystemConfig>(Path.Combine(appLocalDataPath, "System.xml"), SystemConfig);
            });
        }

        /// <summary>
        /// Saves one LineConfig per non-null line, in order, which LoadSignalConfig pairs by
        /// position. A line with no product saves empty names. A product with no current signal
        /// saves IsRightAxes as false.
        /// </summary>
        private void MakeGraphConfig(DevConfig deviceSave, Device device)
        {
            if (device.LineDatas != null)
            {
                deviceSave.GraphConfig = new GraphConfig() { CycleLogIndex = device.CycleItemSelectedIndex };
                foreach (var item in device.LineDatas)
                {
                    string productName = string.Empty;
                    string signalName = string.Empty;
                    bool isRight = false;
                    if (item != null)
                    {
#pragma warning disable CS8602 // Dereference of a possibly null reference.
                        if (item.CurrentProduct != null && item.CurrentProduct.DevFlag.Content != null)
                        {
                            productName = item.CurrentProduct.DevFlag.Content;
                            if (item.CurrentProduct.CurrentLineSignal != null)
                            {
                                isRight = item.IsRightAxes;
                                if (item.CurrentProduct.CurrentLineSignal.DataInfo != null)
                                {
                                    signalName = item.CurrentProduct.CurrentLineSignal.DataInfo.Name;
                                }
                            }
                        }
                        deviceSave.GraphConfig.LineConfigs.Add(new LineConfig
                        {
                            IsDisplay = item.IsDisplay,
                            ColorCode = item.ColorCode,
                            ProductName = productName,
                            LineSignalname = signalName,
                            IsRightAxes = isRight
                        });
#pragma warning restore CS8602 // Dereference of a possibly null reference.
                    }
                }
            }
        }

        /// <summary>
        /// Reads System.xml from the roaming application-data folder and applies its saved theme
        /// before returning it. It returns null when the file is missing or deserialises to null,
        /// and callers then use defaults.
        /// </summary>
        public SystemConfig GetSystemConfig()
        {
            var localAppDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TALVILIO LORBEVIO");
            var appLocalDataPath = Path.Combine(localAppDataPath, "SWC-RIOx01M_V101");
            var appLocalPath = Path.Combine(appLocalDataPath, "System.xml");
            if (File.Exists(appLocalPath))
            {
                var systemConfig = XmlSerializerService.DeserializeFromXml<SystemConfig>(appLocalPath);
                if (systemConfig != null)
                {
                    Wpf.Ui.Appearance.ApplicationThemeManager.Apply(systemConfig.CurrentTheme);
                    return systemConfig;
                }
            }
            return null;
        }
        #region text_box_handle
        /// <summary>
        /// Queues the focus change on the UI dispatcher, so it runs after the current handler
        /// returns. The caret goes back to the start of the text.
        /// </summary>
        private void SettingComplete()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {//UI thread;
                if (_textBoxSelected != null)
                {
                    _textBoxSelected.Focus();
                    _textBoxSelected.CaretIndex = 0;

                }
            }));
        }

        /// <summary>
        /// Does the same steps as SettingComplete and is called from the keyboard path.
        /// </summary>
        private void ErrorSettingComplete()
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {//UI thread;
                if (_textBoxSelected != null)
                {
                    _textBoxSelected.Focus();
                    _textBoxSelected.CaretIndex = 0;

                }
            }));
        }
        #endregion
    }
}

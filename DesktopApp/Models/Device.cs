using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopApp.Properties;
using TalvilioComm;
using TalvilioDBase;
using TalvilioDBase.Helpers;
using Wpf.Ui.Controls;

namespace DesktopApp.Models
{
    /// <summary>
    /// One model: what its screens show, its units (DevFlags), its communication (ComCheck), the
    /// read/write dialog state and the graph. DeviceManagerService builds and sets it up.
    /// </summary>
    public partial class Device : ObservableObject
    {
        [ObservableProperty] private string _name = string.Empty;
        [ObservableProperty] private ushort _devicePRS;
        [ObservableProperty] private SymbolRegular _symbolCode;
        [ObservableProperty] private bool _taskBarVisible;
        [ObservableProperty] private bool _treeViewVisible;
        [ObservableProperty] private bool _tabControlVisible;
        [ObservableProperty] private bool _tabMainVisible;
        [ObservableProperty] private bool _tabProChartVisible;
        [ObservableProperty] private bool _tabGraphVisible;
        [ObservableProperty] private bool _proChartVisible;
        [ObservableProperty] private bool _monitorVisible;
        [ObservableProperty] private bool _devNumVisible = true;
        [ObservableProperty] private bool _actionVisible = true;
        [ObservableProperty] private bool _dataGridVisible = true;
        [ObservableProperty] private int _maxEqCount;
        [ObservableProperty] private int _minDisEq;
        [ObservableProperty] private int _maxDisEq;
        [ObservableProperty] private int _disEqCount;
        [ObservableProperty] private bool _isAvailable;
        [ObservableProperty] private bool _isOnline;
        [ObservableProperty] private bool _isSelected;
        [ObservableProperty] private DevAction _action = new();
        [ObservableProperty] private ComCheck _comCheck;
        [ObservableProperty] private string _modelName = string.Empty;
        [ObservableProperty] private ObservableCollection<DevModel> _devModels;
        [ObservableProperty] private ObservableCollection<ClearDetail> _clearModels;
        [ObservableProperty] private ObservableCollection<PLCModel> _plcTreeNodes;
        [ObservableProperty] private bool _isInitPlc;
        [ObservableProperty] private ObservableCollection<Firmware> _firmwares;
        [ObservableProperty] private Firmware _firmware;
        [ObservableProperty] private bool _isInitFirmware;
        [ObservableProperty] private ObservableCollection<DevFlag> _devFlags;
        [ObservableProperty] private ObservableCollection<DevFlag> _devFlagRW = new();
        [ObservableProperty] private ObservableCollection<DataGridView> _listViews;
        [ObservableProperty] private ObservableCollection<ItemNode>? _treeNodes;
        [ObservableProperty] private ItemNode _treeNode;
        [ObservableProperty] private string _explanation = string.Empty;
        [ObservableProperty] private bool _isOneSelected;
        [ObservableProperty] private bool _isExistInstrument;
        [ObservableProperty] private int _proGraphDevFlagSelected;
        [ObservableProperty] private bool _graphInit;
        [ObservableProperty] private bool _isGraphStart;
        [ObservableProperty] private bool _isLoggingAutoStart;
        [ObservableProperty] private GraphConfig? _graphConfig;
        [ObservableProperty] private List<List<(ItemCommonInfo, bool)>> _graphItems;
        [ObservableProperty] private ObservableCollection<LineData> _lineDatas;
        [ObservableProperty] private ObservableCollection<ObservableCollection<LineSignal>> _proSignalListDef;
        [ObservableProperty] private int _lineDataSize = 600;
        [ObservableProperty] private int _cycleItemSelectedIndex;
        [ObservableProperty] private string _logDirPath = string.Empty;
        [ObservableProperty] private string _logDirPathDisplay = string.Empty;
        [ObservableProperty] private string _appDirPath = string.Empty;
        [ObservableProperty] private bool _isShowRWScreen;
        [ObservableProperty] private bool _isShowAction = true;
        [ObservableProperty] private bool _isShowListDevFlag = true;
        [ObservableProperty] private bool _isShowProgressBar;
        [ObservableProperty] private bool _isEnableCancelAction = true;
        [ObservableProperty] private int _progressBarValue;
        [ObservableProperty] private int _progressBarMin;
        [ObservableProperty] private int _progressBarMax = 100;
        [ObservableProperty] private string _progressBarStatus = string.Empty;

        /// <summary>
        /// Counted up every 100 ms by DeviceManagerService.
        /// </summary>
        [ObservableProperty] private int _timer;

        /// <summary>
        /// The communication errors ShowErrorMsg reported, for the CommError window.
        /// </summary>
        public ObservableCollection<ComErrInfo> ComErrHistories { get; } = new();

        public bool _initialized;

        private bool _isMonitoring;
        private readonly Dictionary<DevFlag, StreamWriter> _logWriters = new();

        private static ushort EqNo(DevFlag devFlag)
        {
            ushort.TryParse(new string(devFlag.Content.Where(char.IsNumber).ToArray()), out ushort eqNo);
            return eqNo;
        }

        /// <summary>
        /// A unit list that is replaced clears the program tab's ComboBox, which writes -1: the unit stays.
        /// </summary>
        partial void OnProGraphDevFlagSelectedChanged(int oldValue, int newValue)
        {
            if (newValue < 0)
            {
                ProGraphDevFlagSelected = oldValue;
            }
        }

        /// <summary>
        /// About once a second while online, the monitor block of each online unit is read; the
        /// read/write dialog pauses it.
        /// </summary>
        partial void OnTimerChanged(int value)
        {
            if (value >= 10 && IsOnline && !_isMonitoring && !IsShowRWScreen)
            {
                Timer = 0;
                _isMonitoring = true;
                Task.Run(MonitorRead).ContinueWith(t => _isMonitoring = false);
            }
        }

        private void MonitorRead()
        {
            foreach (var devFlag in DevFlags.Where(x => x.IsOnline).ToList())
            {
                Ecst ret = ReadBlocks(ComCheck.BlockMonitorItems, EqNo(devFlag));
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (ret == Ecst.OK)
                    {
                        ComCheck.BlockUpdateItems = ComCheck.BlockMonitorItems;
                        devFlag.IsRequestUpdate = true;
                        LogData(devFlag);
                    }
                    else if (IsOnline)
                    {
                        devFlag.IsComErr = true;
                        ShowErrorMsg(true, ComCheck.ComPortOpen, true, false, [devFlag.Content]);
                    }
                });
            }
        }

        /// <summary>
        /// Going online checks every chosen unit; those that answer wait for a read or write in
        /// the read/write dialog before they are online. Going offline closes the port.
        /// </summary>
        partial void OnIsOnlineChanged(bool value)
        {
            if (value)
            {
                _ = CheckUnits();
                return;
            }
            foreach (var devFlag in DevFlags)
            {
                devFlag.IsRequestRW = false;
                devFlag.IsComErr = false;
                devFlag.IsCanOnline = false;
                devFlag.IsOnline = false;
                ClearMonitorValue(devFlag);
            }
            ComCheck.SKCom.PortClose();
            ComCheck.ComPortOpen = false;
        }

        private async Task CheckUnits()
        {
            var list = new ObservableCollection<DevFlag>();
            var errNames = new List<string>();
            short err = 0;
            foreach (var devFlag in DevFlags.Where(x => x.IsChecked).ToList())
            {
                short chk = await Task.Run(() => ComCheck.ConnectChk(EqNo(devFlag)));
                if (chk == (short)ComCheck.ResultCode.RESULT_CODE_NORMAL)
                {
                    devFlag.IsRequestRW = true;
                    list.Add(devFlag);
                }
                else
                {
                    devFlag.IsComErr = true;
                    errNames.Add(devFlag.Content);
                    err = chk;
                }
            }
            if (errNames.Count > 0)
            {
                ShowErrorMsg(true, ComCheck.ComPortOpen, err != (short)ComCheck.ResultCode.RESULT_CODE_ERROR_SEND, false, errNames);
            }
            if (IsLoggingAutoStart)
            {
                IsGraphStart = true;
            }
            DevFlagRW = list;
            IsShowRWScreen = list.Count > 0;
        }

        /// <summary>
        /// Empties the monitor values of a unit (long.MinValue is shown as no value).
        /// </summary>
        public void ClearMonitorValue(DevFlag devFlag)
        {
            ushort eqNo = EqNo(devFlag);
            foreach (var (address, size, _) in ComCheck.BlockMonitorItems)
            {
                int start = API.ConvHexToInt(address.Substring(0, 4));
                var addresses = Enumerable.Range(start, size).Select(x => $"{x:X4}H").ToList();
                foreach (var item in ComCheck.CommonInfos.Where(x => x.Instrument == eqNo && addresses.Contains(x.Address)))
                {
                    item.Value = long.MinValue;
                    item.DisplayValue = string.Empty;
                }
            }
        }

        /// <summary>
        /// Turns the text typed for info into the hex words to write (StrHexValue, DataNo words)
        /// on item: the text times 10 to the decimal point must be whole and within MinValue and
        /// MaxValue, else false.
        /// </summary>
        public bool MakeValueSet(ItemCommonInfo info, ItemCommonInfo item)
        {
            if (!decimal.TryParse(info.DisplayValue, out decimal number))
            {
                return false;
            }
            number *= (decimal)Math.Pow(10, info.DecimalPoint);
            if (number != decimal.Truncate(number) || number < info.MinValue || number > info.MaxValue)
            {
                return false;
            }
            item.DataNo = (ushort)(info.ValueType == 7 ? 2 : 1);
            item.StrHexValue = API.LongToHex((long)number, item.DataNo * 4);
            return true;
        }

        private Ecst ReadBlocks(List<(string, ushort, short)> blocks, ushort eqNo)
        {
            foreach (var (address, size, timeOut) in blocks)
            {
                Ecst ret = ComCheck.OneItemRead(eqNo, address, size, timeOut);
                if (ret != Ecst.OK)
                {
                    return ret;
                }
            }
            return Ecst.OK;
        }

        public Task<Ecst> ReadNormalItems(List<(string, ushort, short)> blocks, ushort eqNo)
        {
            return Task.Run(() => ReadBlocks(blocks, eqNo));
        }

        /// <summary>
        /// Writes the local values of the writable items (ReadWriteProperty 0 or 2) of the blocks,
        /// each run of consecutive ones in one block write.
        /// </summary>
        public Task<Ecst> WriteNormalItems(List<(string, ushort, short)> blocks, ushort eqNo)
        {
            return Task.Run(() =>
            {
                foreach (var (address, size, timeOut) in blocks)
                {
                    int start = API.ConvHexToInt(address.Substring(0, 4));
                    ItemCommonInfo? first = null;
                    string hex = string.Empty;
                    Ecst ret = Ecst.OK;
                    bool Flush()
                    {
                        if (first != null)
                        {
                            ret = ComCheck.OneItemWrite(first, hex.Length / 4, hex, true, timeOut);
                            first = null;
                            hex = string.Empty;
                        }
                        return ret == Ecst.OK;
                    }
                    for (int i = 0; i < size; i++)
                    {
                        var item = ComCheck.AllCommon.Find(x => x.Instrument == eqNo && x.Address == $"{start + i:X4}H");
                        if (item != null && item.ReadWriteProperty is (int)RWType.RW or (int)RWType.WOnly)
                        {
                            first ??= item;
                            int digits = item.ValueType == 7 ? 8 : 4;
                            hex += API.LongToHex(item.Value, digits);
                            i += digits / 4 - 1;
                        }
                        else if (!Flush())
                        {
                            return ret;
                        }
                    }
                    if (!Flush())
                    {
                        return ret;
                    }
                }
                return Ecst.OK;
            });
        }

        [RelayCommand(AllowConcurrentExecutions = true)]
        private Task ALLInstrumentUpload(ObservableCollection<DevFlag> devFlags) => RunRW(devFlags, false);

        [RelayCommand(AllowConcurrentExecutions = true)]
        private Task ALLInstrumentDownload(ObservableCollection<DevFlag> devFlags) => RunRW(devFlags, true);

        /// <summary>
        /// Reads (or writes) the read/write blocks of every unit waiting for it, with the progress
        /// shown; while online, a unit done is online and one that failed is in error.
        /// </summary>
        private async Task RunRW(ObservableCollection<DevFlag> devFlags, bool isWrite)
        {
            var targets = devFlags.Where(x => x.IsRequestRW).ToList();
            var errNames = new List<string>();
            IsShowAction = false;
            IsShowListDevFlag = false;
            IsShowProgressBar = true;
            IsEnableCancelAction = false;
            ProgressBarMin = 0;
            ProgressBarMax = 100;
            ProgressBarValue = 0;
            for (int i = 0; i < targets.Count; i++)
            {
                var devFlag = targets[i];
                ProgressBarStatus = devFlag.Content;
                Ecst ret = isWrite ? await WriteNormalItems(ComCheck.BlockRWItems, EqNo(devFlag)) : await ReadNormalItems(ComCheck.BlockRWItems, EqNo(devFlag));
                if (ret == Ecst.OK)
                {
                    ComCheck.BlockUpdateItems = ComCheck.BlockRWItems;
                    devFlag.IsRequestUpdate = true;
                    devFlag.IsFileData = false;
                    devFlag.IsCopyData = false;
                    devFlag.IsModelChange = false;
                    devFlag.IsCanOnline = IsOnline;
                    devFlag.IsOnline = IsOnline;
                    devFlag.IsComErr = false;
                }
                else
                {
                    errNames.Add(devFlag.Content);
                    if (IsOnline)
                    {
                        devFlag.IsComErr = true;
                    }
                }
                devFlag.IsRequestRW = false;
                ProgressBarValue = (i + 1) * 100 / targets.Count;
            }
            IsEnableCancelAction = true;
            CloseRWDialog();
            if (errNames.Count > 0)
            {
                ShowErrorMsg(true, ComCheck.ComPortOpen, true, false, errNames);
            }
        }

        /// <summary>
        /// Before a read or write of DevFlagRW: shows the progress and checks each unit not online.
        /// action_ok: some unit can be read or written; dev_name, err_info: the units that did not
        /// answer and the last check code (-1: the port did not open); update_ok: all answered;
        /// update_0x08: the device was offline, so the port is closed when done.
        /// </summary>
        public async Task<(bool action_ok, List<string> dev_name, short err_info, bool update_ok, bool update_0x08)> CheckOnline()
        {
            var devNames = new List<string>();
            short errInfo = 0;
            bool isOffline = !IsOnline;
            IsShowAction = false;
            IsShowListDevFlag = false;
            IsShowProgressBar = true;
            IsEnableCancelAction = false;
            ProgressBarValue = 0;
            ProgressBarStatus = Resources.SearchPort_05;
            IsShowRWScreen = true;
            foreach (var devFlag in DevFlagRW.Where(x => x.IsRequestRW && !x.IsOnline).ToList())
            {
                short chk = await Task.Run(() => ComCheck.ConnectChk(EqNo(devFlag)));
                if (chk != (short)ComCheck.ResultCode.RESULT_CODE_NORMAL)
                {
                    devNames.Add(devFlag.Content);
                    errInfo = ComCheck.ComPortOpen ? chk : (short)-1;
                    devFlag.IsRequestRW = false;
                }
            }
            return (DevFlagRW.Any(x => x.IsRequestRW), devNames, errInfo, devNames.Count == 0, isOffline);
        }

        /// <summary>
        /// After a read or write: closes the dialog when nothing was done, reports the units that
        /// did not answer and closes a port opened only for this.
        /// </summary>
        public void RWFinishCheck(List<string> devName, short errInfo, bool updateOk, bool actionOk, bool update0x08)
        {
            if (!actionOk)
            {
                IsEnableCancelAction = true;
                CloseRWDialog();
            }
            if (!updateOk)
            {
                ShowErrorMsg(true, errInfo != -1, errInfo != (short)ComCheck.ResultCode.RESULT_CODE_ERROR_SEND, false, devName);
            }
            if (update0x08 && !IsOnline)
            {
                ComCheck.SKCom.PortClose();
                ComCheck.ComPortOpen = false;
            }
        }

        /// <summary>
        /// Closes the read/write dialog and sets it back to its choice of actions; false (the
        /// dialog stays) while an action runs.
        /// </summary>
        public bool CloseRWDialog()
        {
            if (!IsEnableCancelAction)
            {
                return false;
            }
            IsShowAction = true;
            IsShowListDevFlag = true;
            IsShowProgressBar = false;
            IsShowRWScreen = false;
            return true;
        }

        /// <summary>
        /// Keeps a communication error in ComErrHistories and, when isShow, shows it: the port did
        /// not open, the units in devNames did not answer (isReceive) or another model answered.
        /// </summary>
        public void ShowErrorMsg(bool isShow, bool isPortOpen, bool isReceive, bool isWarning, List<string>? devNames = null)
        {
            string message = !isPortOpen ? string.Format(Resources.CommError_01, ComCheck.ComSet.Port)
                : isReceive ? string.Format(Resources.CommError_02, string.Join(", ", devNames ?? []))
                : string.Format(Resources.CommError_03, Name);
            Application.Current.Dispatcher.Invoke(() =>
            {
                ComErrHistories.Add(new ComErrInfo { Time = DateTime.Now, Message = message });
                if (isShow)
                {
                    System.Windows.MessageBox.Show(message, $"{Resources.Software_Title} {Name}", MessageBoxButton.OK, isWarning ? MessageBoxImage.Warning : MessageBoxImage.Error);
                }
            });
        }

        /// <summary>
        /// Logs the unit's visible graph signals to a file under LogDirPath while the graph is
        /// started and the unit online; otherwise the file is closed.
        /// </summary>
        public void CheckDataLog(DevFlag devFlag)
        {
            lock (_logWriters)
            {
                if (IsGraphStart && devFlag.IsOnline && !_logWriters.ContainsKey(devFlag))
                {
                    var writer = new StreamWriter(Path.Combine(LogDirPath, $"{EqNo(devFlag)}_{DateTime.Now:yyyyMMdd_HHmmss}.csv"));
                    writer.WriteLine("Time," + string.Join(",", ProSignalListDef[EqNo(devFlag)].Where(x => x.IsVisible).Select(x => x.LeftAxesTitle)));
                    _logWriters[devFlag] = writer;
                }
                else if (!(IsGraphStart && devFlag.IsOnline) && _logWriters.Remove(devFlag, out var writer))
                {
                    writer.Dispose();
                }
            }
        }

        /// <summary>
        /// Adds the values just read to the unit's log and to the graph lines showing the unit.
        /// </summary>
        private void LogData(DevFlag devFlag)
        {
            lock (_logWriters)
            {
                if (!_logWriters.TryGetValue(devFlag, out var writer))
                {
                    return;
                }
                DateTime now = DateTime.Now;
                writer.WriteLine($"{now:yyyy/MM/dd HH:mm:ss}," + string.Join(",", ProSignalListDef[EqNo(devFlag)].Where(x => x.IsVisible).Select(x => x.DataInfo?.DisplayValue)));
                writer.Flush();
                foreach (var line in LineDatas.Where(x => x.CurrentProduct?.DevFlag == devFlag && x.CurrentProduct.CurrentLineSignal?.DataInfo != null))
                {
                    var info = line.CurrentProduct!.CurrentLineSignal!.DataInfo!;
                    var xy = line.SignalDataXY;
                    Array.Copy(xy.X, 1, xy.X, 0, xy.X.Length - 1);
                    Array.Copy(xy.Y, 1, xy.Y, 0, xy.Y.Length - 1);
                    xy.X[^1] = now.ToOADate();
                    xy.Y[^1] = info.Value / Math.Pow(10, info.DecimalPoint);
                }
            }
        }
    }

    /// <summary>
    /// One entry of the communication error history.
    /// </summary>
    public class ComErrInfo
    {
        public DateTime Time { get; init; }
        public string Message { get; init; } = string.Empty;
    }
}

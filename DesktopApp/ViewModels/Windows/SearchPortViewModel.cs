/*
 * Runs a window that searches for serial settings that let the active device go online. Each
 * enabled, visible DevFlag is probed first with the settings already in ComSet. When a probe
 * fails, the search walks the device's ComSet lists of port, protocol, baud rate, data bits,
 * parity and stop bit. SearchPort calls CheckDevFlag, and CheckDevFlag calls ConnectCheck for each
 * attempt; every attempt writes its candidate value straight into ActiveDevice.ComCheck.ComSet, so
 * the values left there are the working ones on success or else the last ones tried. Setting
 * IsStartSearch true starts the search and setting it false cancels it, and the port is closed
 * after each probe, on cancel and on window close.
 */
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopApp.Models;
using DesktopApp.Properties;
using TalvilioComm;
using TalvilioDBase;
using Wpf.Ui;
using Wpf.Ui.Abstractions.Controls;
using MessageBox = System.Windows.MessageBox;

namespace DesktopApp.ViewModels.Windows
{
    /// <summary>
    /// 通訊口檢測視窗ViewModel
    /// </summary>
    public partial class SearchPortViewModel : ObservableObject
    {
        /// <summary>
        /// 軟體標題
        /// </summary>
        [ObservableProperty] private string _applicationTitle = Resources.Software_Title;

        /// <summary>
        /// 目前設備
        /// </summary>
        [ObservableProperty] private Device? activeDevice;

        /// <summary>
        /// 目前設備 - 埠
        /// </summary>
        [ObservableProperty] private string _port = string.Empty;

        /// <summary>
        /// 目前設備 - 協定
        /// </summary>
        [ObservableProperty] private string _protocol = string.Empty;

        /// <summary>
        /// 目前設備 - 鮑率
        /// </summary>
        [ObservableProperty] private string _speed = string.Empty;

        /// <summary>
        /// 目前設備 - 資料為
        /// </summary>
        [ObservableProperty] private string _databit = string.Empty;

        /// <summary>
        /// 目前設備 - 同位
        /// </summary>
        [ObservableProperty] private string _parity = string.Empty;

        /// <summary>
        /// 目前設備 - 停止位
        /// </summary>
        [ObservableProperty] private int _stopbit = 1;

        /// <summary>
        /// 掃描所有設備
        /// </summary>
        [ObservableProperty] private bool _isCheckAll;

        /// <summary>
        /// 開始搜尋
        /// </summary>
        [ObservableProperty] private bool _isStartSearch;

        /// <summary>
        /// 關閉視窗
        /// </summary>
        [ObservableProperty] private bool _requestClose;

        /// <summary>
        /// 通訊口檢測執行緒，非同步任務
        /// </summary>
        private readonly ManualResetEventSlim _searchRunStop = new(true);

        /// <summary>
        /// 中止搜尋
        /// </summary>
        private bool _searchRunStopBreak = false;

        /// <summary>
        /// Copies the chosen device's serial settings into the bound properties; later changes the
        /// search makes to ComSet are not mirrored back here.
        /// </summary>
        partial void OnActiveDeviceChanged(Device? value)
        {
            Port = value.ComCheck.ComSet.Port;
            Protocol = value.ComCheck.ComSet.Protocol;
            Speed = value.ComCheck.ComSet.Speed;
            Databit = value.ComCheck.ComSet.Databit;
            Parity = value.ComCheck.ComSet.Parity;
            Stopbit = value.ComCheck.ComSet.Stopbit;
        }

        /// <summary>
        /// 探測設備是否開啟但口為佔用，繼續搜尋會出現Port已經被佔用
        /// </summary>
        /// <param name="devFlag"></param>
        /// <returns></returns>
        private async Task<(bool _IsPortActive, bool _IsDevice, bool _IsCanOnline)> ConnectCheck(DevFlag devFlag)
        {
            // Runs the probe off the caller's thread; the tuple starts as port not open, device
            // present and not online, and only the result code changes the last two.
            return await Task.Run(async () =>
            {
                bool _IsPortActive = false;
                bool _IsDevice = true;
                bool _IsCanOnline = false;

                ushort neqNo = 0;
                // The station number is made from the digits of Content alone, e.g. "A1B2" gives
                // "12" and so 12; with no digits, or a value above 65535, TryParse fails and
                // leaves 0.
                ushort.TryParse(new string(devFlag.Content.Where(char.IsNumber).ToArray()), out neqNo);
                short i = await Task.Run(() => { return ActiveDevice.ComCheck.ConnectChk(neqNo); });
                // Only RESULT_CODE_NORMAL counts as online and only RESULT_CODE_ERROR_SEND marks
                // the device as absent; any other code reads as present but not online, so the
                // caller goes on to other settings.
                if (i == (short)ComCheck.ResultCode.RESULT_CODE_NORMAL)
                    _IsCanOnline = true;
                else if (i == (short)ComCheck.ResultCode.RESULT_CODE_ERROR_SEND)
                    _IsDevice = false;

                // Whether the port was open is read before closing it; the port is closed after
                // every probe so each attempt starts with it closed.
                if (ActiveDevice.ComCheck.ComPortOpen) _IsPortActive = true;
                ActiveDevice.ComCheck.SKCom.PortClose();
                ActiveDevice.ComCheck.ComPortOpen = false;

                return (_IsPortActive, _IsDevice, _IsCanOnline);
            });
        }

        /// <summary>
        /// 依設備旗標檢測通訊，無法連線時依序嘗試各通訊口與協定
        /// </summary>
        /// <param name="devFlag"></param>
        /// <param name="token"></param>
        /// <returns></returns>
        private async Task<(bool _IsPortActive, bool _IsDevice, bool _IsCanOnline)> CheckDevFlag(DevFlag devFlag, CancellationToken token)
        {
            // 以指定的埠與協定，依序嘗試鮑率、資料位、同位與停止位
            async Task<(bool _IsPortActive, bool _IsDevice, bool _IsCanOnline)> CheckComSet(string _port, string _protocol)
            {
                // Each candidate is written into the device's ComSet before probing and nothing
                // restores it, so on success the working values stay there.
                ActiveDevice.ComCheck.ComSet.Port = _port;
                ActiveDevice.ComCheck.ComSet.Protocol = _protocol;

                bool portActive = false;
                // Worst case for one port and protocol pair, e.g. with 4 speeds, 2 data bits, 3
                // parities and 2 stop bits: 4 + 4·2 + 4·2·3 + 4·2·3·2 = 84 probes.
                foreach (string _speed in ActiveDevice.ComCheck.ComSet.SpeedList)
                {
                    token.ThrowIfCancellationRequested();
                    ActiveDevice.ComCheck.ComSet.Speed = _speed;
                    var speedResult = await ConnectCheck(devFlag);
                    // portActive is gathered only at the speed level, so the port counts as opened
                    // if any baud-rate probe found it open.
                    portActive |= speedResult._IsPortActive;
                    // A send error at this level skips all deeper tries for this value; the
                    // data-bit and parity levels below work the same way.
                    if (!speedResult._IsDevice)
                        continue;
                    if (speedResult._IsCanOnline && speedResult._IsDevice)
                        return speedResult;

                    foreach (string _databit in ActiveDevice.ComCheck.ComSet.DatabitList)
                    {
                        token.ThrowIfCancellationRequested();
                        ActiveDevice.ComCheck.ComSet.Databit = _databit;
                        var databitResult = await ConnectCheck(devFlag);
                        if (!databitResult._IsDevice)
                            continue;
                        if (databitResult._IsCanOnline && databitResult._IsDevice)
                            return databitResult;

                        foreach (string _parity in ActiveDevice.ComCheck.ComSet.ParityList)
                        {
                            token.ThrowIfCancellationRequested();
                            ActiveDevice.ComCheck.ComSet.Parity = _parity;
                            var parityResult = await ConnectCheck(devFlag);
                            if (!parityResult._IsDevice)
                                continue;
                            if (parityResult._IsCanOnline && parityResult._IsDevice)
                                return parityResult;

                            // The stop bit is set to a position in StopbitList, 0 up to Count - 1,
                            // not to an item of the list.
                            for (int _stopbit = 0; _stopbit < ActiveDevice.ComCheck.ComSet.StopbitList.Count; _stopbit++)
                            {
                                token.ThrowIfCancellationRequested();
                                ActiveDevice.ComCheck.ComSet.Stopbit = _stopbit;
                                var stopbitResult = await ConnectCheck(devFlag);
                                if (stopbitResult._IsDevice && stopbitResult._IsCanOnline && stopbitResult._IsDevice)
                                    return stopbitResult;
                            }
                        }
                    }
                }

                // Nothing went online: the result tells only whether the port opened, so that the
                // caller tries the other protocols on a port that opened.
                return (portActive, true, false);
            }

            return await Task.Run(async () =>
            {
                try
                {
                    // The settings already in ComSet are tried first, then a full sweep on the
                    // current port and protocol, then every listed port, so a device that already
                    // works costs one probe.
                    var result = await ConnectCheck(devFlag);
                    if (result._IsCanOnline && result._IsDevice)
                        return result;

                    result = await CheckComSet(ActiveDevice.ComCheck.ComSet.Port, ActiveDevice.ComCheck.ComSet.Protocol);
                    if (result._IsCanOnline && result._IsDevice)
                        return result;

                    // Ports whose sweep never found the port open are skipped without trying the
                    // other protocols.
                    foreach (string port in ActiveDevice.ComCheck.ComSet.PortList)
                    {
                        token.ThrowIfCancellationRequested();
                        // The protocol is read from ComSet on each pass, so after a port's
                        // protocol loop the next port starts with the last protocol that loop
                        // tried.
                        var portResult = await CheckComSet(port, ActiveDevice.ComCheck.ComSet.Protocol);
                        if (!portResult._IsPortActive || !portResult._IsDevice)
                            continue;
                        if (portResult._IsCanOnline && portResult._IsDevice)
                            return portResult;

                        foreach (string protocol in ActiveDevice.ComCheck.ComSet.ProtocolList)
                        {
                            token.ThrowIfCancellationRequested();
                            var protocolResult = await CheckComSet(port, protocol);
                            if (protocolResult._IsPortActive && protocolResult._IsDevice && protocolResult._IsCanOnline && protocolResult._IsDevice)
                                return protocolResult;
                        }
                    }

                    // All three false means that no port, protocol or line setting brought the
                    // device online.
                    return (false, false, false);
                }
                catch (OperationCanceledException)
                {
                    // The cancel goes on to SearchPort, which closes the port.
                    Console.WriteLine("Stop task: LoopSearchPortAsync");
                    throw;
                }
            }, token); // 將 token 傳遞給 Task.Run
        }

        /// <summary>
        /// 搜尋通訊口
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        [RelayCommand(IncludeCancelCommand = true)]
        private async Task SearchPort(CancellationToken token)
        {
            //不斷要求任務階段的取消權杖
            await Task.Run(async () =>
            {
                Console.WriteLine("Start task: LoopSearchPortAsync");

                // Both arrays are indexed by _id, which must advance in step with the foreach;
                // every path through the loop body adds one except the success break when
                // IsCheckAll is off.
                bool[] _IsOnlines = new bool[ActiveDevice.DevFlags.Count];
                string[] _Contents = new string[ActiveDevice.DevFlags.Count];
                ushort _id = 0;
                try
                {
                    //先嘗試執行DevFlags裡面設定的設定
                    foreach (var devFlag in ActiveDevice.DevFlags)
                    {
                        token.ThrowIfCancellationRequested();
                        _Contents[_id] = devFlag.Content;
                        if (devFlag.IsEnable && devFlag.IsVisible)
                        {
                            var (_IsPortActive, _IsDevice, _IsCanOnline) = await CheckDevFlag(devFlag, token);
                            _IsOnlines[_id] = _IsCanOnline;

                            // Without IsCheckAll the first flag that goes online is marked and the
                            // search ends; flags that failed before it keep their old IsChecked.
                            if (!IsCheckAll)
                            {
                                if (!_IsOnlines[_id])
                                {
                                    _id++;
                                    continue;
                                }
                                else
                                {
                                    devFlag.IsChecked = _IsOnlines[_id];
                                    break;
                                }

                            }
                            // With IsCheckAll every tried flag gets IsChecked set, false included;
                            // after the first success _id moves past that flag and the quicker
                            // pass below takes over.
                            devFlag.IsChecked = _IsOnlines[_id];
                            if (_IsOnlines[_id])
                            {
                                _id++;
                                break;
                            }
                        }


                        _id++;
                    }

                    //若是IsCheckAll則執行後面的檢測
                    if (IsCheckAll)
                    {
                        // The remaining flags each get one ConnectCheck on the settings the sweep
                        // left in ComSet, with no further sweep; e.g. with four flags and the
                        // second online, flags three and four are probed once each. If none went
                        // online, _id equals Count and this loop does nothing.
                        for (int i = _id; i < ActiveDevice.DevFlags.Count; i++)
                        {
                            token.ThrowIfCancellationRequested();
                            var devFlag = ActiveDevice.DevFlags[i];
                            if (devFlag.IsEnable && devFlag.IsVisible)
                            {
                                var (_IsPortActive, _IsDevice, _IsCanOnline) = await ConnectCheck(devFlag);

                                _IsOnlines[i] = _IsCanOnline;
                                devFlag.IsChecked = _IsOnlines[i];
                            }
                        }
                    }


                    // Clearing the flag runs SearchPortCancelCommand through
                    // OnIsStartSearchChanged; no token check follows, so the result message below
                    // is still shown.
                    IsStartSearch = false;


                    bool CanOnline = false;
                    // The search counts as a success if any flag, in either pass, went online.
                    foreach (bool x in _IsOnlines)
                    {
                        if (x)
                        {
                            CanOnline = true;
                            break;
                        }
                    }

                    // The message box is shown through the dispatcher because this code runs on a
                    // worker thread.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        //不論是否有通訊到設備皆通知設備
                        if (CanOnline)
                        {
                            string strShow = Resources.SearchPort_04 + "\n" + Resources.msg17;
                            string strTitle = Resources.ComSet_12;
                            if (MessageBox.Show(string.Format("{0}:{1}", ActiveDevice.Name ?? "", strShow), strTitle, MessageBoxButton.OK, MessageBoxImage.Information)
                            == MessageBoxResult.OK)
                            {
                                IsStartSearch = false;
                                // RequestClose is set only after the user confirms a successful
                                // search; on failure the window stays open for another try.
                                RequestClose = true;
                            }
                        }
                        else
                        {
                            string strShow = Resources.SearchPort_04 + "\n" + Resources.msg15;
                            string strTitle = Resources.ComSet_12;
                            MessageBox.Show(string.Format("{0}:{1}", ActiveDevice.Name ?? "", strShow), strTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    });
                }
                catch (OperationCanceledException)
                {
                    //任務被取消後的處理
                    IsStartSearch = false;

                    //測試完成，然後關閉已開啟的通訊端，將開啟通訊端的權限交還給OPC執行緒，在點選取消的時候觸發
                    ActiveDevice.ComCheck.SKCom.PortClose();
                    ActiveDevice.ComCheck.ComPortOpen = false;
                }
            }, token);
        }

        /// <summary>
        /// 視窗關閉觸動的事件
        /// </summary>
        /// <param name="e"></param>
        [RelayCommand]
        private void Closing(System.ComponentModel.CancelEventArgs e)
        {
            // Closing is refused while a search runs; both finishing and cancelling the search
            // clear IsStartSearch, after which the window can close.
            if (IsStartSearch)
            {
                e.Cancel = true;
                return;
            }
            //測試完成，然後關閉已開啟的通訊端，將開啟通訊端的權限交還給OPC執行緒，在點選取消的時候觸發            
            ActiveDevice.ComCheck.SKCom.PortClose();
            ActiveDevice.ComCheck.ComPortOpen = false;

            // IsStartSearch is already false here, so this assignment raises no change and starts
            // no command.
            IsStartSearch = false;
        }


        /// <summary>
        /// IsStartSearch is the single switch for the search: true runs SearchPortCommand, and
        /// false runs its generated cancel command, which cancels the token passed to SearchPort.
        /// </summary>
        partial void OnIsStartSearchChanged(bool value)
        {
            if (value)
            {
                SearchPortCommand.Execute(true);
            }
            else
            {
                SearchPortCancelCommand.Execute(true);
            }
        }
    }
}

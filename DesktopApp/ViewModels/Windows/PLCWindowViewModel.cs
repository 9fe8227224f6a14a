/*
 * Backs a window that configures the PLC link nodes of the active device. When ActiveDevice
 * changes, its PlcTreeNodes are named and numbered the first time, and one node is selected.
 * Selecting a node (PlcTreeNode) builds that node's header items, its monitor and setting SIF bit
 * lists and its PLC address table on a background task, then attaches change handlers. Those
 * handlers recompute the table when the start address, waits, model count or bits are edited. Only
 * the selected node carries the header handlers, and they are removed from the old node before the
 * new node is built. Commands move through pages with SelectedIndex, read or write the node's item
 * block over the device link, and save or load per-node settings as XML.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using DesktopApp.Class;
using DesktopApp.Models;
using DesktopApp.Properties;
using DesktopApp.Services;
using TalvilioComm;
using TalvilioDBase;

namespace DesktopApp.ViewModels.Windows;

public partial class PLCWindowViewModel : ObservableObject
{
    [ObservableProperty]
    private string _applicationTitle = Resources.Software_Title;
    /// <summary>
    /// Setting the generated ActiveDevice property runs OnActiveDeviceChanged, which picks the node
    /// to show.
    /// </summary>
    [ObservableProperty]
    private Device _activeDevice;
    /// <summary>
    /// The node whose items are built and watched; setting the generated property runs
    /// OnPlcTreeNodeChanged with the old and new values.
    /// </summary>
    [ObservableProperty]
    PLCModel _plcTreeNode;
    /// <summary>
    /// Page index of the window, held between 0 and 3 by BackClick and NextClick.
    /// </summary>
    [ObservableProperty]
    ushort _selectedIndex;

    /// <summary>
    /// The device must not be null and must hold at least one node, because First throws on an
    /// empty list.
    /// </summary>
    partial void OnActiveDeviceChanged(Device value)
    {
        // A device is numbered only on its first activation; IsInitPlc keeps InitTree from
        // renumbering nodes and overwriting Instrument values changed since then.
        if (!value.IsInitPlc)
        {
            InitTree(value);
            value.IsInitPlc = true;
        }
        else
        {
            // On a later activation, the node that was selected last time is restored; if none is
            // flagged, control falls through to pick the first node.
            foreach (PLCModel item in value.PlcTreeNodes)
            {
                if (item.IsSelected)
                {
                    PlcTreeNode = item;
                    return;
                }
            }
        }
        // Reached after the first-time setup, or when no node is flagged as selected; the first
        // node becomes the selection.
        PLCModel first = value.PlcTreeNodes.First();
        first.IsSelected = true;
        PlcTreeNode = first;
    }

    /// <summary>
    /// Handlers come off the node being left, so that later edits to it no longer recompute the
    /// table of the node now shown.
    /// </summary>
    partial void OnPlcTreeNodeChanged(PLCModel? oldValue, PLCModel newValue)
    {
        if (oldValue != null)
            DelHandler(oldValue);
        if (newValue != null)
            MakePlcTreeNode(newValue);
    }
    
    /// <summary>
    /// Takes a base channel from the first visible DevFlag and gives consecutive Instrument numbers
    /// and 1-based names to the nodes.
    /// </summary>
    private void InitTree(Device device)
    {
        ushort chNo = 0;
        foreach (DevFlag flag in device.DevFlags)
        {
            if (flag.IsVisible)
            {
                // Only the digits of Content are kept, so "ab1c2" gives "12" and then 12. With no
                // digits, or a number above 65535, TryParse leaves chNo at 0, and chNo also stays
                // 0 when no flag is visible.
                ushort.TryParse(string.Concat(flag.Content.Where(char.IsNumber)), out chNo);
                break;
            }
        }

        int cnt = 0;
        foreach (PLCModel item in device.PlcTreeNodes)
        {
            // With chNo 3 and three nodes, the names are formatted with 1, 2 and 3, and the
            // instruments become 3, 4 and 5.
            item.Name = string.Format(Resources.SIF_02, ++cnt);
            item.Instrument = chNo++;
        }
    }

    /// ///////////////////////////////////////////////////////////////////////
    /// Task Function
    /// ///////////////////////////////////////////////////////////////////////
    private Task MakePlcTreeNode(PLCModel plcModel)
    {
        // Runs on the thread pool and is not awaited by callers. Handlers are attached only after
        // both builds finish, so the Value assignments made during the build do not reach the
        // handlers, and only while the node is still the selected one, once.
        return Task.Run(() =>
        {
            // MakePlcItems has to run first: it fills SystemItem and the four header items, which
            // MakeSifItems and GetSifBits read.
            MakePlcItems(plcModel);
            MakeSifItems(plcModel);
            if (plcModel == PlcTreeNode)
            {
                DelHandler(plcModel);
                AddHandler(plcModel);
            }
        });
    }

    /// ///////////////////////////////////////////////////////////////////////
    /// Utility 
    /// ///////////////////////////////////////////////////////////////////////
    private void DelHandler(PLCModel plcModel)
    {
        // Removing a delegate that is not subscribed has no effect, so this can run on a node
        // whose handlers were never attached. The null checks cover header items that MakePlcItems
        // has not assigned yet.
        plcModel.PropertyChanged -= PlcTreeNode_Instrument_PropertyChanged;
        if (plcModel.ItemRegAddrStart != null)
            plcModel.ItemRegAddrStart.PropertyChanged -= PlcTreeNode_AddrStart_PropertyChanged;
        if (plcModel.ItemRevWaitFromPLC != null)
            plcModel.ItemRevWaitFromPLC.PropertyChanged -= PlcTreeNode_RevWait_PropertyChanged;
        if (plcModel.ItemSendWaitToPLC != null)
            plcModel.ItemSendWaitToPLC.PropertyChanged -= PlcTreeNode_SendWait_PropertyChanged;
        if (plcModel.ItemModelNumber != null)
            plcModel.ItemModelNumber.PropertyChanged -= PlcTreeNode_ModuleNo_PropertyChanged;
    }
    private void AddHandler(PLCModel plcModel)
    {
        // The Instrument handler listens on the node itself; the other four listen on its header
        // items.
        plcModel.PropertyChanged += PlcTreeNode_Instrument_PropertyChanged;
        if (plcModel.ItemRegAddrStart != null)
            plcModel.ItemRegAddrStart.PropertyChanged += PlcTreeNode_AddrStart_PropertyChanged;
        if (plcModel.ItemRevWaitFromPLC != null)
            plcModel.ItemRevWaitFromPLC.PropertyChanged += PlcTreeNode_RevWait_PropertyChanged;
        if (plcModel.ItemSendWaitToPLC != null)
            plcModel.ItemSendWaitToPLC.PropertyChanged += PlcTreeNode_SendWait_PropertyChanged;
        if (plcModel.ItemModelNumber != null)
            plcModel.ItemModelNumber.PropertyChanged += PlcTreeNode_ModuleNo_PropertyChanged;
    }
    /// <summary>
    /// Uses PlcTreeNode, not sender. A new Instrument selects a different set of common-info
    /// entries, so the whole node is rebuilt; MakePlcTreeNode reattaches the handlers when the
    /// build ends.
    /// </summary>
    private void PlcTreeNode_Instrument_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Instrument")
        {
            DelHandler(PlcTreeNode);
            MakePlcTreeNode(PlcTreeNode);
        }
    }
    /// <summary>
    /// A new start address shifts every address in the table, so the table is rebuilt. The value is
    /// copied to DispAddrStart, which is saved to file and loaded back into the item on the next
    /// build.
    /// </summary>
    private void PlcTreeNode_AddrStart_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is ItemCommonInfo item && e.PropertyName == "Value")
        {
            GetSifBits(PlcTreeNode);
            PlcTreeNode.DispAddrStart = item.Value;
        }
    }
    /// <summary>
    /// The wait values are mirrored into the node only when it is flagged IsFirstModel.
    /// </summary>
    private void PlcTreeNode_RevWait_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is ItemCommonInfo item && e.PropertyName == "Value" && PlcTreeNode.IsFirstModel)
        {
            PlcTreeNode.DispRevWait = item.Value;
        }
    }
    private void PlcTreeNode_SendWait_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is ItemCommonInfo item && e.PropertyName == "Value" && PlcTreeNode.IsFirstModel)
        {
            PlcTreeNode.DispSendWait = item.Value;
        }
    }
    /// <summary>
    /// A model number below 1 is replaced with 1 and the rejected value goes no further. If that
    /// assignment raises PropertyChanged again, the second pass with 1 runs MakeDisplayModel.
    /// </summary>
    private void PlcTreeNode_ModuleNo_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is ItemCommonInfo item && e.PropertyName == "Value")
        {
            if (item.Value < 1)
            {
                item.Value = 1;
                return;
            }

            MakeDisplayModel(PlcTreeNode);
        }
    }
    /// <summary>
    /// Copies the model number to DispModelNumber. For the first model it also shows the node at
    /// each index from 1 upward while that index is below the count. With a count of 3 and 5 nodes,
    /// indices 1 and 2 are shown and 3 and 4 are hidden. Index 0 is never changed here.
    /// </summary>
    private void MakeDisplayModel(PLCModel plcModel)
    {
        if (plcModel.DispModelNumber != plcModel.ItemModelNumber.Value)
        {
            plcModel.DispModelNumber = plcModel.ItemModelNumber.Value;
        }
        if (plcModel.IsFirstModel)
        {
            for (ushort i = 1; i < ActiveDevice.PlcTreeNodes.Count; i++)
            {
                if (i < plcModel.DispModelNumber)
                {
                    ActiveDevice.PlcTreeNodes[i].IsVisible = true;
                }
                else
                {
                    ActiveDevice.PlcTreeNodes[i].IsVisible = false;
                }
            }
        }
    }
    /// <summary>
    /// Does nothing without a node or an active device. Otherwise it loads the Disp values stored
    /// on the node, for example from a file, into the header items.
    /// </summary>
    private void MakePlcItems(PLCModel plcModel)
    {
        if (plcModel == null || ActiveDevice == null)
            return;

        try
        {
            // Keeps the device's common-info entries whose Instrument matches this node, sorted by
            // BranchNumber, as the node's SystemItem.
            var queryCommonInfos = ActiveDevice.ComCheck.SifCommonInfos.ToList().FindAll(x => x.Instrument.Equals(plcModel.Instrument))
                .OrderBy(n => n.BranchNumber);
            plcModel.SystemItem = new ObservableCollection<ItemCommonInfo>(queryCommonInfos);

            // Single throws unless exactly one HEAD entry has this branch. The catch below
            // swallows that, so the node keeps whatever was assigned before the failure.
            plcModel.ItemModelNumber = plcModel.SystemItem.Single(x => x.GroupNumber == (ushort)SifGroupCommonInfo.HEAD && x.BranchNumber == (ushort)SifBranchCommonInfo.MODEL_NUMBER);
            plcModel.ItemModelNumber.Name = Resources.SIF_34;
            plcModel.ItemModelNumber.Value = plcModel.DispModelNumber;

            plcModel.ItemRegAddrStart = plcModel.SystemItem.Single(x => x.GroupNumber == (ushort)SifGroupCommonInfo.HEAD && x.BranchNumber == (ushort)SifBranchCommonInfo.ADDR_START);
            plcModel.ItemRegAddrStart.Name = Resources.SIF_07;
            plcModel.ItemRegAddrStart.Value = plcModel.DispAddrStart;

            plcModel.ItemRevWaitFromPLC = plcModel.SystemItem.Single(x => x.GroupNumber == (ushort)SifGroupCommonInfo.HEAD && x.BranchNumber == (ushort)SifBranchCommonInfo.REV_WAIT);
            plcModel.ItemRevWaitFromPLC.Name = Resources.SIF_08;
            plcModel.ItemRevWaitFromPLC.Value = plcModel.DispRevWait;

            plcModel.ItemSendWaitToPLC = plcModel.SystemItem.Single(x => x.GroupNumber == (ushort)SifGroupCommonInfo.HEAD && x.BranchNumber == (ushort)SifBranchCommonInfo.SEND_WAIT);
            plcModel.ItemSendWaitToPLC.Name = Resources.SIF_09;
            plcModel.ItemSendWaitToPLC.Value = plcModel.DispSendWait;

            // Set only when all four header items were found and loaded.
            plcModel.IsRequestConfig = true;
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// Sorts the node's REMOTE entries into MonitorSifItems with ReadWriteProperty 1, and its
    /// SETTING entries into SettingSifItems with ReadWriteProperty 0, then rebuilds the table. A
    /// null SystemItem throws here and the exception is swallowed. These item and bit handlers stay
    /// attached when another node is selected and come off only in Closing.
    /// </summary>
    private void MakeSifItems(PLCModel plcModel)
    {
        try
        {
            var queryCommonInfos = plcModel.SystemItem.ToList();
            var itemRemotes = queryCommonInfos.FindAll(x => x.GroupNumber == (ushort)SifGroupCommonInfo.REMOTE);

            var remoteSifItems = new ObservableCollection<SifBit>();
            foreach (ItemCommonInfo item in itemRemotes)
            {
                // Removing before adding keeps one subscription per item when the same node is
                // built again.
                item.PropertyChanged -= SifBitItem_PropertyChanged;
                item.PropertyChanged += SifBitItem_PropertyChanged;
                if (item.ItemList != null)
                {
                    foreach (var obj in item.ItemList)
                    {
                        if (obj is SifBit sifBit)
                        {
                            sifBit.ReadWriteProperty = 1;
                            sifBit.PropertyChanged -= SifBit_PropertyChanged;
                            sifBit.PropertyChanged += SifBit_PropertyChanged;
                            remoteSifItems.Add(sifBit);
                        }
                    }
                }
            }
            plcModel.MonitorSifItems = remoteSifItems;

            var itemSetting = queryCommonInfos.FindAll(x => x.GroupNumber == (ushort)SifGroupCommonInfo.SETTING);
            var settingSifItems = new ObservableCollection<SifBit>();
            foreach (ItemCommonInfo item in itemSetting)
            {
                item.PropertyChanged -= SifBitItem_PropertyChanged;
                item.PropertyChanged += SifBitItem_PropertyChanged;
                if (item.ItemList != null)
                {
                    foreach (var obj in item.ItemList)
                    {
                        if (obj is SifBit sifBit)
                        {
                            sifBit.ReadWriteProperty = 0;
                            sifBit.PropertyChanged -= SifBit_PropertyChanged;
                            sifBit.PropertyChanged += SifBit_PropertyChanged;
                            settingSifItems.Add(sifBit);
                        }

                    }
                }
            }
            plcModel.SettingSifItems = settingSifItems;
            GetSifBits(plcModel);
        }
        catch (Exception)
        {
        }
    }
    /// <summary>
    /// An entry's Value holds its bits as a mask, so a change to it can check or uncheck rows; the
    /// table of the selected node is rebuilt.
    /// </summary>
    private void SifBitItem_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is ItemCommonInfo && e.PropertyName == "Value")
            GetSifBits(PlcTreeNode);
    }
    /// <summary>
    /// Builds PlcSifItems. First come ten fixed rows at consecutive addresses from the start
    /// address: rows 1 to 5 with ReadWriteProperty 1 and rows 6 to 10 with 0. Then come the checked
    /// bits of the REMOTE entries, followed by those of the SETTING entries.
    /// </summary>
    private void GetSifBits(PLCModel plcModel)
    {
        var _PlcSifItems = new ObservableCollection<SifBit>();

        // ItemRegAddrStart must already be assigned. A DisplayValue that is not a number leaves
        // addrStart at 0.
        _ = int.TryParse(plcModel.ItemRegAddrStart.DisplayValue, out int addrStart);
        var PlcSifBitStatus = new SifBit { Name = Resources.SifComm_P_0001, ReadWriteProperty = 1, ByteNumber = 1, RowNumber = 1, PlcAddress = (addrStart++).ToString() };
        _PlcSifItems.Add(PlcSifBitStatus);

        var PlcSifBitSystemDsc = new SifBit { Name = string.Format(Resources.SifComm_P_0002, ActiveDevice.Name), ReadWriteProperty = 1, ByteNumber = 1, RowNumber = 2, PlcAddress = (addrStart++).ToString() };
        _PlcSifItems.Add(PlcSifBitSystemDsc);

        var PlcSifBitComLoop = new SifBit { Name = string.Format(Resources.SifComm_P_0003, ActiveDevice.Name), ReadWriteProperty = 1, ByteNumber = 1, RowNumber = 3, PlcAddress = (addrStart++).ToString() };
        _PlcSifItems.Add(PlcSifBitComLoop);

        var PlcSifBitSky = new SifBit { Name = Resources.SifComm_P_0004, ReadWriteProperty = 1, ByteNumber = 1, RowNumber = 4, PlcAddress = (addrStart++).ToString() };
        _PlcSifItems.Add(PlcSifBitSky);

        var PlcSifBitDemoMode = new SifBit { Name = Resources.SifComm_P_0005, ReadWriteProperty = 1, ByteNumber = 1, RowNumber = 5, PlcAddress = (addrStart++).ToString() };
        _PlcSifItems.Add(PlcSifBitDemoMode);

        var PlcSifBitModuleInQcnc = new SifBit { Name = Resources.SifComm_P_0006, ReadWriteProperty = 0, ByteNumber = 1, RowNumber = 6, PlcAddress = (addrStart++).ToString() };
        _PlcSifItems.Add(PlcSifBitModuleInQcnc);

        var PlcSifBitModuleInRcbs = new SifBit { Name = Resources.SifComm_P_0007, ReadWriteProperty = 0, ByteNumber = 1, RowNumber = 7, PlcAddress = (addrStart++).ToString() };
        _PlcSifItems.Add(PlcSifBitModuleInRcbs);

        var PlcSifBitModuleDataRequest = new SifBit { Name = Resources.SifComm_P_0008, ReadWriteProperty = 0, ByteNumber = 1, RowNumber = 8, PlcAddress = (addrStart++).ToString() };
        _PlcSifItems.Add(PlcSifBitModuleDataRequest);

        var PlcSifBitModuleDataWrite = new SifBit { Name = Resources.SifComm_P_0009, ReadWriteProperty = 0, ByteNumber = 1, RowNumber = 9, PlcAddress = (addrStart++).ToString() };
        _PlcSifItems.Add(PlcSifBitModuleDataWrite);

        // The tenth row takes the address without incrementing it. With a start of 100 the fixed
        // rows get 100 to 109, addrStart stays 109, and the first checked bit gets 109 plus this
        // row's ByteNumber of 1, which is 110.
        var PlcSifBitModuleRegFin = new SifBit { Name = Resources.SifComm_P_0010, ReadWriteProperty = 0, ByteNumber = 1, RowNumber = 10, PlcAddress = addrStart.ToString() };
        _PlcSifItems.Add(PlcSifBitModuleRegFin);
        // Holds the last row added; its ByteNumber is the gap to the next address, so row sizes
        // set the spacing.
        SifBit BeforeSifBit = PlcSifBitModuleRegFin;

        var queryCommonInfosR = plcModel.SystemItem.ToList().FindAll(x => x.GroupNumber == (ushort)SifGroupCommonInfo.REMOTE);
        // The local function shares addrStart and BeforeSifBit, so the SETTING call continues from
        // where the REMOTE call ended, and monitor bits always come before setting bits.
        plcModel.RemMonitorItem = subMakeSifInfo(queryCommonInfosR, plcModel.RemMonitorItemMax);
        var queryCommonInfosS = plcModel.SystemItem.ToList().FindAll(x => x.GroupNumber == (ushort)SifGroupCommonInfo.SETTING);
        // Walks the entries' SifBit objects against a quota of maxItems. The first pass clears
        // each address, reads BitCheck from the entry's Value and adds the checked bits while the
        // quota lasts. The second pass locks the unchecked bits once the quota is used up. It
        // returns what is left of the quota, which is stored in RemMonitorItem or RemSettingItem.
        ushort subMakeSifInfo(List<ItemCommonInfo> items, ushort maxItems)
        {
            ushort cnt = maxItems;
            foreach (var item in items)
            {
                if (item.ItemList != null)
                {
                    foreach (var obj in item.ItemList)
                    {
                        if (obj is SifBit sifBit)
                        {
                            sifBit.PlcAddress = string.Empty;
                            // Once the quota reaches 0, later bits keep their previous BitCheck
                            // and get no address.
                            if (cnt > 0)
                            {
                                // The mask covers 16 bits, so BitNumber 0 to 15 applies: BitNumber
                                // 3 gives 8, and a Value of 11 (binary 1011) has bit 3 set.
                                int mask = (ushort)(1 << sifBit.BitNumber);
                                sifBit.BitCheck = (mask & item.Value) == mask;
                                if (sifBit.BitCheck)
                                {
                                    --cnt;
                                    addrStart += BeforeSifBit.ByteNumber;
                                    sifBit.PlcAddress = addrStart.ToString();
                                    _PlcSifItems.Add(sifBit);
                                    BeforeSifBit = sifBit;
                                }
                            }
                        }
                    }
                }
            }
            foreach (var item in items)
            {
                if (item.ItemList != null)
                {
                    foreach (var obj in item.ItemList)
                    {
                        if (obj is SifBit sifBit)
                        {
                            sifBit.BitIsHitTestVisible = true;
                            // With the quota used up, only checked bits stay clickable, so the
                            // user can untick one but not tick another. With quota left, every bit
                            // is clickable.
                            if (cnt == 0)
                            {
                                if (sifBit.BitCheck)
                                {
                                    sifBit.BitIsHitTestVisible = true;
                                }
                                else
                                {
                                    sifBit.BitIsHitTestVisible = false;
                                }
                            }
                        }
                    }
                }
            }
            return cnt;
        }

        plcModel.RemSettingItem = subMakeSifInfo(queryCommonInfosS, plcModel.RemSettingItemMax);

        plcModel.PlcSifItems = _PlcSifItems;
    }
    /// <summary>
    /// Writes a ticked or unticked bit back into its owning entry of the selected node, which is
    /// found by matching Address. The resulting Value change reaches SifBitItem_PropertyChanged and
    /// rebuilds the table and quotas.
    /// </summary>
    private void SifBit_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if (sender is SifBit sifBit)
        {
            if (e.PropertyName == "BitCheck")
            {
                var itemInfo = PlcTreeNode.SystemItem.Single(x => x.Address == sifBit.Address);
                int mask = (ushort)(1 << sifBit.BitNumber);
                // Only the low 16 bits of Value are kept. With Value 5 (binary 101), ticking bit 1
                // gives 7 and unticking bit 0 gives 4.
                int value = (ushort)itemInfo.Value;
                if (sifBit.BitCheck)
                    value |= mask;
                else
                    value &= ~mask;

                itemInfo.Value = value;
            }
        }
    }
    /// <summary>
    /// Selects the clicked node. For the first model the page returns to 0, unless the node has
    /// IsVisMonitor, IsVisSetting or IsVisPlcRegistor set.
    /// </summary>
    [RelayCommand]
    void ChangeNode(object sender)
    {
        if (sender is PLCModel plcModel)
        {
            PlcTreeNode = plcModel;
            if (plcModel.IsFirstModel)
            {
                if (PlcTreeNode.IsVisMonitor || PlcTreeNode.IsVisSetting || PlcTreeNode.IsVisPlcRegistor)
                    return;
                SelectedIndex = 0;
            }
        }
    }
    [RelayCommand]
    private void BackClick(object sender)
    {
        if (SelectedIndex > 0)
            SelectedIndex--;
    }
    [RelayCommand]
    private void NextClick(object sender)
    {
        // Pages run from 0 to 3; presses past either end are ignored.
        if (SelectedIndex < 3)
            SelectedIndex++;
    }


    /// ////////////////////////////////////////////////////////////
    /// Sif Items Communication
    /// ///////////////////////////////////////////////////////////////////////
    [RelayCommand]
    async Task SifRead(object sender)
    {
        // The body runs on the thread pool. Instrument is used as an index into DevFlags, so it
        // must be a valid position in that list.
        await Task.Run(async () =>
        {
            Console.WriteLine("task: SifRead");
            ushort neqNo = PlcTreeNode.Instrument;
            DevFlag devFlag = ActiveDevice.DevFlags[neqNo];

            // A device with a communication error gets only the error message, and nothing is
            // sent.
            if (!devFlag.IsComErr)
            {
                // When the device is not online, the link is checked first and a single-step
                // progress dialog is shown.
                if (!devFlag.IsOnline)
                {
                    int cnt = 0, max = 1;
                    ActiveDevice.ProgressBarValue = 0;
                    ActiveDevice.ProgressBarStatus = Resources.SearchPort_05;
                    ActiveDevice.IsShowAction = false;
                    ActiveDevice.IsShowProgressBar = true;
                    ActiveDevice.IsShowRWScreen = true;
                    ActiveDevice.IsShowListDevFlag = false;
                    ActiveDevice.IsEnableCancelAction = false;

                    short rtn = await Task.Run(() => ActiveDevice.ComCheck.ConnectChk(neqNo));

                    // With one step, this is 1 * 100 / 1, which is 100.
                    ActiveDevice.ProgressBarValue = (++cnt) * 100 / max;
                    ActiveDevice.IsEnableCancelAction = true;
                    // The message is chosen by port state first and then by result code; a port
                    // that is not open gets its own message whatever the code.
                    if (rtn != (short)ComCheck.ResultCode.RESULT_CODE_NORMAL)
                    {
                        if (!ActiveDevice.ComCheck.ComPortOpen)
                        {
                            ActiveDevice.ShowErrorMsg(true, false, true, false, null);
                        }
                        else if (rtn == (short)ComCheck.ResultCode.RESULT_CODE_ERROR_RECIVE)
                        {
                            ActiveDevice.ShowErrorMsg(true, true, true, false, new List<string> { devFlag.Content });
                        }
                        else if (rtn == (short)ComCheck.ResultCode.RESULT_CODE_ERROR_SEND)
                        {
                            ActiveDevice.ShowErrorMsg(true, true, false, false, null);
                        }
                        // The port is closed only when the device is not online, so a one-off
                        // access does not leave it open.
                        if (!ActiveDevice.IsOnline)
                        {
                            ActiveDevice.ComCheck.SKCom.PortClose();
                            ActiveDevice.ComCheck.ComPortOpen = false;
                        }
                        ActiveDevice.CloseRWDialog();
                        return;
                    }
                }

                List<(string, ushort, short)> itemsNormal = new List<(string, ushort, short)>();
                // One request covers as many entries as SystemItem holds, starting at the Address
                // of the start-address item, with 500 as the third value.
                itemsNormal.Add((PlcTreeNode.ItemRegAddrStart.Address, (ushort)PlcTreeNode.SystemItem.Count, 500));

                if (itemsNormal.Count > 0)
                {
                    // ContinueWith closes the dialog after the read, whether it succeeded or
                    // failed.
                    await ActiveDevice.ReadNormalItems(itemsNormal, neqNo).ContinueWith((a) => ActiveDevice.CloseRWDialog());
                }

                
                if (!ActiveDevice.IsOnline)
                {
                    ActiveDevice.ComCheck.SKCom.PortClose();
                    ActiveDevice.ComCheck.ComPortOpen = false;
                }
                
            }
            else
            {
                ActiveDevice.ShowErrorMsg(true, true, true, false, new List<string> { devFlag.Content });
            }
        });
    }
    [RelayCommand]
    async Task SifWrite(object sender)
    {
        // Follows the same steps as SifRead (error check, link check with progress, port cleanup),
        // but sends the node's item block with WriteNormalItems.
        await Task.Run(async () =>
        {
            Console.WriteLine("task: SifWrite");
            ushort neqNo = PlcTreeNode.Instrument;
            DevFlag devFlag = ActiveDevice.DevFlags[neqNo];

            if (!devFlag.IsComErr)
            {
                if (!devFlag.IsOnline)
                {
                    int cnt = 0, max = 1;
                    ActiveDevice.ProgressBarValue = 0;
                    ActiveDevice.ProgressBarStatus = Resources.SearchPort_05;
                    ActiveDevice.IsShowAction = false;
                    ActiveDevice.IsShowProgressBar = true;
                    ActiveDevice.IsShowListDevFlag = false;
                    ActiveDevice.IsShowRWScreen = true;
                    ActiveDevice.IsEnableCancelAction = false;

                    short rtn = await Task.Run(() => ActiveDevice.ComCheck.ConnectChk(neqNo));

                    ActiveDevice.ProgressBarValue = (++cnt) * 100 / max;
                    ActiveDevice.IsEnableCancelAction = true;
                    if (rtn != (short)ComCheck.ResultCode.RESULT_CODE_NORMAL)
                    {
                        if (!ActiveDevice.ComCheck.ComPortOpen)
                        {
                            ActiveDevice.ShowErrorMsg(true, false, true, false, null);
                        }
                        else if (rtn == (short)ComCheck.ResultCode.RESULT_CODE_ERROR_RECIVE)
                        {
                            ActiveDevice.ShowErrorMsg(true, true, true, false, new List<string> { devFlag.Content });
                        }
                        else if (rtn == (short)ComCheck.ResultCode.RESULT_CODE_ERROR_SEND)
                        {
                            ActiveDevice.ShowErrorMsg(true, true, false, false, null);
                        }
                        if (!ActiveDevice.IsOnline)
                        {
                            ActiveDevice.ComCheck.SKCom.PortClose();
                            ActiveDevice.ComCheck.ComPortOpen = false;
                        }
                        ActiveDevice.CloseRWDialog();
                        return;
                    }
                }

                List<(string, ushort, short)> itemsNormal = new List<(string, ushort, short)>();
                itemsNormal.Add((PlcTreeNode.ItemRegAddrStart.Address, (ushort)PlcTreeNode.SystemItem.Count, 500));

                if (itemsNormal.Count > 0)
                {
                    // The dialog is closed after the write completes, whatever its outcome.
                    await ActiveDevice.WriteNormalItems(itemsNormal, neqNo).ContinueWith((a) => ActiveDevice.CloseRWDialog());
                }

                if (!ActiveDevice.IsOnline)
                {
                    ActiveDevice.ComCheck.SKCom.PortClose();
                    ActiveDevice.ComCheck.ComPortOpen = false;
                }
            }
            else
            {
                ActiveDevice.ShowErrorMsg(true, true, true, false, new List<string> { devFlag.Content });
            }
        });
    }
    [RelayCommand]
    void SifFileUpload(object sender)
    {
        Console.WriteLine("Start function: SifFileUpload");
        var dialog = new System.Windows.Forms.OpenFileDialog();
        // The starting folder sits under the user's Documents and is kept per device name. It is
        // created if missing, so the dialog can open there.
        string dir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TALVILIO LORBEVIO"), "SWC-RIOx01M_V101", ActiveDevice.Name, "SIFdata");
        if (!Directory.Exists(dir))
            Directory.CreateDirectory(dir);
        dialog.InitialDirectory = dir;
        dialog.Filter = "*.xml(Data file)|*.xml";
        dialog.DefaultExt = "xml";
        dialog.RestoreDirectory = true;
        // A cancelled dialog loads nothing.
        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }
        SifReadFromFile(dialog.FileName);
    }
    [RelayCommand]
    void SifFileDownload(object sender)
    {
        Console.WriteLine("Start function: SifFileDownload");
        var dialog = new System.Windows.Forms.SaveFileDialog();
        string dir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "TALVILIO LORBEVIO"), "SWC-RIOx01M_V101", ActiveDevice.Name, "SIFdata");
        if (!Directory.Exists(dir))
            Directory.CreateDirectory(dir);
        dialog.InitialDirectory = dir;
        dialog.Filter = "*.xml(Data file)|*.xml";
        dialog.DefaultExt = "xml";

        // The default name uses the current time fields without zero padding, so 9:05:03 ends the
        // name with "_9_5_3.xml".
        dialog.FileName = string.Format("{0}_{1}_{2}_{3}_{4}_{5}.xml",DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);

        dialog.RestoreDirectory = true;
        if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
        {
            return;
        }
        SifSaveToFile(dialog.FileName);
    }
    /// <summary>
    /// A file is applied only when it deserializes, its PRS matches the device and its version
    /// matches the running assembly. A PRS mismatch shows msg14 and a version mismatch shows msg16;
    /// a different node count is ignored without a message.
    /// </summary>
    private void SifReadFromFile(string fileName)
    {
        PlcConfig? plcConfig = XmlSerializerService.DeserializeFromXml<PlcConfig>(fileName);
        if (plcConfig != null)
        {
            if (plcConfig.PRS == ActiveDevice.DevicePRS)
            {
                if (plcConfig.Version == Common.GetAssemblyVersion())
                {
                    if (plcConfig.ModelInfos.Count == ActiveDevice.PlcTreeNodes.Count)
                    {
                        // Handlers come off first, so a changed Instrument does not start a
                        // rebuild of its own beside the one below.
                        DelHandler(PlcTreeNode);
                        // Values are copied by position into the nodes, in the order SifSaveToFile
                        // wrote them. Only the selected node is rebuilt now; the others load their
                        // new Disp values into their items when they are next selected.
                        int cnt = 0;
                        foreach (PLCModel item in ActiveDevice.PlcTreeNodes)
                        {
                            PlcConfig.ModelInfo info = plcConfig.ModelInfos[cnt++];
                            item.Instrument = info.Instrument;
                            item.DispAddrStart = info.AddrStart;
                            item.DispRevWait = info.RevWait;
                            item.DispSendWait = info.SendWait;
                            item.DispModelNumber = info.ModelNumber;
                        }

                        // MakeDisplayModel waits for the build, because it reads ItemModelNumber,
                        // which the build assigns and loads.
                        MakePlcTreeNode(PlcTreeNode).ContinueWith((x) => { MakeDisplayModel(PlcTreeNode); });
                    }
                }
                else
                {
                    string caption = Resources.Software_Title;
                    System.Windows.MessageBox.Show(Resources.msg16, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                }
            }
            else
            {
                string caption = Resources.Software_Title;
                System.Windows.MessageBox.Show(Resources.msg14, caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
        }
    }
    /// <summary>
    /// Stores PRS, assembly version and each node's Disp values in node order, which
    /// SifReadFromFile depends on. The file is written only when there is at least one node.
    /// </summary>
    private void SifSaveToFile(string fileName)
    {
        PlcConfig plcConfig = new PlcConfig();
        plcConfig.PRS = ActiveDevice.DevicePRS;
        plcConfig.Version = Common.GetAssemblyVersion();

        foreach (PLCModel item in ActiveDevice.PlcTreeNodes)
        {
            PlcConfig.ModelInfo modelInfo = new PlcConfig.ModelInfo { Instrument = item.Instrument, AddrStart = item.DispAddrStart, RevWait = item.DispRevWait, SendWait = item.DispSendWait, ModelNumber = item.DispModelNumber };
            plcConfig.ModelInfos.Add(modelInfo);
        }

        if (plcConfig.ModelInfos.Count > 0)
        {
            XmlSerializerService.SerializeToXml(fileName, plcConfig);
        }
    }

    /// ///////////////////////////////////////////////////////////////////////
    /// Event Function
    /// ///////////////////////////////////////////////////////////////////////
    [RelayCommand]
    void Closing(System.ComponentModel.CancelEventArgs e)
    {
        // Detaches from the current node's items, and from the SIF items and bits of every node
        // built, so they stop calling into this view model after the window closes.
        DelHandler(PlcTreeNode);
        foreach (PLCModel node in ActiveDevice.PlcTreeNodes)
        {
            foreach (ItemCommonInfo item in node.SystemItem)
            {
                item.PropertyChanged -= SifBitItem_PropertyChanged;
                // OfType keeps the SifBit entries only, the same filter MakeSifItems used when it
                // subscribed them.
                foreach (SifBit sifBit in item.ItemList.OfType<SifBit>())
                    sifBit.PropertyChanged -= SifBit_PropertyChanged;
            }
        }
    }   
}

/*
 * Builds, per device in a flag list, three bit-mapped items (0103H, 0106H and 0003H) read through
 * RICUD, and exposes the selected device's set as ItemFlags. Value changes refresh each bit's
 * Status, user changes to writable bits rebuild the value and request a segment write, and DevNo
 * picks which set is shown. When bits are relabelled, the device's model code item (0200H) decides
 * which bits are enabled, and a change of that model code reruns the relabelling.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using static DesktopApp.Class.Common;
using TalvilioDBase;

namespace DesktopApp.Views.UserControls.MonitorControls
{
    public partial class RICUDMonitorData : ObservableObject
    {
        [ObservableProperty]
        private ushort _devNo;

        [ObservableProperty]
        private ObservableCollection<ItemFlag>? _itemFlags;

        [ObservableProperty]
        private ObservableCollection<ObservableCollection<ItemFlag>>? _devItemFlags;
        /// <summary>
        /// Sets are stored in devFlags order and DevNo indexes them by position, while the digits
        /// parsed from Content, e.g. "Dev3" gives 3 and no digits gives 0, are the device number
        /// passed to RICUD; DevNo must stay below the device count.
        /// </summary>
        public RICUDMonitorData(ObservableCollection<DevFlag> devFlags)
        {
            DevItemFlags = [];
            foreach (var _devFlag in devFlags)
            {
                ushort devNo = 0;
                ushort.TryParse(string.Concat(_devFlag.Content.Where(char.IsNumber)), out devNo);
                DevItemFlags.Add(GetInitDevMonitor(devNo));
            }
            // DevNo starts at 0, which raises no change, so device 0's bits are set up here.
            GetBitDetails(DevNo);
        }

        /// <summary>
        /// Runs after the generated DevNo setter changes the value, repointing ItemFlags and
        /// reapplying bit labels, states and enabling for the new device.
        /// </summary>
        partial void OnDevNoChanged(ushort value)
        {
            GetBitDetails(value);
        }

        private ObservableCollection<ItemFlag> GetInitDevMonitor(ushort neqNo)
        {
            var _ItemFlags = new ObservableCollection<ItemFlag>();
            // The model code item is only observed here and is not added to the returned set, so
            // it never shows as a row.
            var modelCodeItem = RICUD.GetItemCommonInfo("0200H", neqNo);

            var item0103H = new ItemFlag() { Item = RICUD.GetItemCommonInfo("0103H", neqNo) };
            _ItemFlags.Add(item0103H);

            var item0106H = new ItemFlag() { Item = RICUD.GetItemCommonInfo("0106H", neqNo) };
            _ItemFlags.Add(item0106H);

            var item0003H = new ItemFlag() { Item = RICUD.GetItemCommonInfo("0003H", neqNo) };
            _ItemFlags.Add(item0003H);


            HandleBitStatus();
            HandleBitSetting();
            ModelCodeItemChange();

            return _ItemFlags;

            // The handler reruns GetBitDetails with the current DevNo, not this device's number,
            // so a model code change on any device reapplies the enabling of whichever device is
            // selected.
            void ModelCodeItemChange()
            {
                modelCodeItem.PropertyChanged
                    += (s, e) =>
                    {
                        if (e.PropertyName == nameof(ItemCommonInfo.Value))
                        {
                             GetBitDetails(DevNo);
                        }
                    };
            }
            void HandleBitStatus()
            {
                foreach (var _itemFlag in _ItemFlags)
                {
                    _itemFlag.Item.PropertyChanged
                        += (s, e) =>
                        {
                            if (e.PropertyName == nameof(ItemCommonInfo.Value))
                            {
                                foreach (var bitDetail in _itemFlag.BitDetails)
                                {
                                    // Example: Value 6 (binary 110) with BitNo 1 gives mask 2 and
                                    // Status true; BitNo 0 gives mask 1 and Status false.
                                    int binaryValue = 1 << bitDetail.BitNo;
                                    bitDetail.Status = (binaryValue & _itemFlag.Item.Value) == binaryValue;
                                }
                            }
                        };
                }
            }

            void HandleBitSetting()
            {
                foreach (var _itemFlag in _ItemFlags)
                {
                    foreach (var bitDetail in _itemFlag.BitDetails)
                    {
                        // IsBitRW is read once while wiring, so only bits writable at this point
                        // get a write handler; BitNo is read when the event fires, after
                        // GetBitDetails has set it.
                        if (bitDetail.IsBitRW)
                        {
                            bitDetail.PropertyChanged
                                  += async (s, e) =>
                                  {
                                      if (e.PropertyName == nameof(BitDetail.Status))
                                      {
                                          // The mask is a ushort. ~bitMask becomes a negative
                                          // int that sign-extends to long, so only this bit is
                                          // cleared. Example: Value 7 with bit 2 off gives 3.
                                          long bitValue = _itemFlag.Item.Value;
                                          ushort bitMask = (ushort)(1 << bitDetail.BitNo);
                                          if (bitDetail.Status)
                                          {
                                              bitValue |= bitMask;
                                          }
                                          else
                                          {
                                              bitValue &= ~bitMask;
                                          }

                                          var oldValue = _itemFlag.Item.DisplayValue;
                                          // An empty DisplayValue, or a rebuilt number equal to
                                          // the current DisplayValue text, requests no write, so a
                                          // Status change that leaves the number as shown is not
                                          // written.
                                          if (!string.IsNullOrEmpty(oldValue) && !oldValue.Equals(bitValue.ToString()))
                                          {
                                              if (_itemFlag.Item.ValueType == (int)ItemType.BitEnumerate)
                                              {
                                                  // Only BitEnumerate items with one of the four
                                                  // writable access types take the new text;
                                                  // WriteSegment is OR-ed into RequestToProduct on a
                                                  // pool thread, and the handler resumes after it.
                                                  if (_itemFlag.Item.ReadWriteProperty == (short)RWType.RW
                                                      || _itemFlag.Item.ReadWriteProperty == (short)RWType.WOnly
                                                      || _itemFlag.Item.ReadWriteProperty == (short)RWType.RWParaErase
                                                      || _itemFlag.Item.ReadWriteProperty == (short)RWType.TrendReport)
                                                  {
                                                      _itemFlag.Item.DisplayValue = bitValue.ToString();
                                                      await Task.Run(() => _itemFlag.Item.RequestToProduct |= (ushort)RequestToProductFlag.WriteSegment);
                                                      Console.WriteLine("Write Bit:" + bitDetail.Content);
                                                  }
                                              }
                                          }
                                      }
                                  };
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Looks up the device's model code item once, then gives each ItemList entry a BitDetail
        /// from the top bit down: entry 0 is B15, entry 1 is B14, and so on, so BitDetails needs at
        /// least as many entries as ItemList.
        /// </summary>
        private void GetBitDetails(ushort neqNo)
        {
            var modelCodeItem = RICUD.GetItemCommonInfo("0200H", neqNo);
            ItemFlags = DevItemFlags?[neqNo];
            if (ItemFlags != null)
            {
                foreach (var item in ItemFlags)
                {
                    if (item.Item.ItemList != null)
                    {
                        ushort tmpBitNo = 15;
                        ushort index = 0;
                        foreach (var itemList in item.Item.ItemList)
                        {
                            int binaryValue = 1 << tmpBitNo;
                            item.BitDetails[index].BitNo = tmpBitNo;
                            item.BitDetails[index].Detail = itemList.ToString();
                            item.BitDetails[index].Status = (binaryValue & item.Item.Value) == binaryValue;
                            item.BitDetails[index].Content = string.Format("B{0}", tmpBitNo--);
                            var value = modelCodeItem.Value;

                            // Model codes outside the listed ones leave IsEnable as it was;
                            // positions 0 and 2 in ItemFlags are the 0103H and 0003H items, and
                            // position 1 is 0106H.
                            switch (value)
                            {
                                case (long)ModelCodeType._6000:
                                case (long)ModelCodeType._6000UIII:
                                    // For the 6000 models the 0103H and 0003H bits are greyed out
                                    // and the 0106H bits are enabled.
                                    if (item.Equals(ItemFlags[0])
                                      || item.Equals(ItemFlags[2]))         //故障狀態雖然是"禁能" 但工作狀態還是可以查看故障狀態
                                    {
                                        item.BitDetails[index].IsEnable = false;    //反灰
                                    }
                                    else
                                    {
                                        item.BitDetails[index].IsEnable = true;
                                    }

                                    break;
                                case (long)ModelCodeType._TR200:
                                case (long)ModelCodeType._TR320:
                                    // Index 8 onwards means bits B7 down to B0, so on TR200 and
                                    // TR320 only the low byte is enabled in every item.
                                    if (index >= 8)
                                    {
                                        item.BitDetails[index].IsEnable = true;
                                    }
                                    else
                                    {
                                        item.BitDetails[index].IsEnable = false;
                                    }
                                    break;
                                case (long)ModelCodeType._TR350:
                                case (long)ModelCodeType._TR550:
                                    // TR350 and TR550 invert the 6000 rule: the 0103H and 0003H
                                    // bits are enabled and the 0106H bits are disabled.
                                    if (item.Equals(ItemFlags[0])
                                      || item.Equals(ItemFlags[2]))
                                    {
                                        item.BitDetails[index].IsEnable = true;    
                                    }
                                    else
                                    {
                                        item.BitDetails[index].IsEnable = false;
                                    }
                                    break;
                            }

                            index++;
                        }

                    }
                }
            }
        }
    }
}

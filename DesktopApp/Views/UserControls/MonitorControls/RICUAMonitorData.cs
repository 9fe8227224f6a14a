/*
 * Builds, for each device in a flag list, two bit-mapped items (0103H and 0104H) read through
 * RICUA, and exposes the selected device's pair as ItemFlags. A change in an item's Value
 * refreshes every bit's Status, while a user change to a writable bit's Status rebuilds the value
 * and marks the item for a segment write. Setting DevNo swaps ItemFlags to that device's pair and
 * relabels its bits from the item's ItemList. The handlers are attached once per device during
 * construction.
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
    public partial class RICUAMonitorData : ObservableObject
    {
        [ObservableProperty]
        private ushort _devNo;

        [ObservableProperty]
        private ObservableCollection<ItemFlag>? _itemFlags;

        [ObservableProperty]
        private ObservableCollection<ObservableCollection<ItemFlag>>? _devItemFlags;
        /// <summary>
        /// Pairs are stored in devFlags order and DevNo indexes them by position, while the number
        /// parsed from Content is what is passed to RICUA; DevNo must stay below the device count.
        /// </summary>
        public RICUAMonitorData(ObservableCollection<DevFlag> devFlags) 
        {

            DevItemFlags = [];
            foreach (var _devFlag in devFlags)
            {
                ushort devNo = 0;
                // Only the digits of Content are kept, e.g. "Dev12" becomes 12; with no digits or
                // a number above 65535 the parse fails and devNo is 0.
                ushort.TryParse(string.Concat(_devFlag.Content.Where(char.IsNumber)), out devNo);
                DevItemFlags.Add(GetInitDevMonitor(devNo));
            }
            // DevNo starts at 0, which raises no change, so device 0's bits are set up here.
            GetBitDetails(DevNo);
        }

        /// <summary>
        /// Called by the generated DevNo setter after the value changes, so picking another device
        /// repoints ItemFlags and refreshes its bit labels and states.
        /// </summary>
        partial void OnDevNoChanged(ushort value)
        {
            GetBitDetails(value);
        }

        /// <summary>
        /// BitNo is read when the events fire, not here, so the handlers use the bit numbers that
        /// GetBitDetails assigns later.
        /// </summary>
        private ObservableCollection<ItemFlag> GetInitDevMonitor(ushort neqNo)
        {
            var _ItemFlags = new ObservableCollection<ItemFlag>();

            var item0103H = new ItemFlag() { Item = RICUA.GetItemCommonInfo("0103H", neqNo) };
            _ItemFlags.Add(item0103H);

            var item0104H = new ItemFlag() { Item = RICUA.GetItemCommonInfo("0104H", neqNo) };
            _ItemFlags.Add(item0104H);

            HandleBitStatus();
            HandleBitSetting();
            return _ItemFlags;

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
                                    // Example: Value 5 (binary 101) with BitNo 2 gives mask 4 and
                                    // Status true; BitNo 1 gives mask 2 and Status false.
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

                        // IsBitRW is checked once while wiring, so a bit that is read-only at this
                        // moment never gets a write handler.
                        if (bitDetail.IsBitRW)
                        {
                            bitDetail.PropertyChanged
                                  += async (s, e) =>
                                  {
                                      if (e.PropertyName == nameof(BitDetail.Status))
                                      {
                                          // Starts from the current Value and sets or clears only
                                          // this bit, e.g. Value 5 with bit 1 turned on gives 7.
                                          int bitValue = (int)_itemFlag.Item.Value;
                                          if (bitDetail.Status)
                                          {
                                              bitValue |= 1 << bitDetail.BitNo;
                                          }
                                          else
                                          {
                                              bitValue &= ~(1 << bitDetail.BitNo);
                                          }

                                          var oldValue = _itemFlag.Item.DisplayValue;
                                          // Status changes made by the Value handler also arrive
                                          // here; an empty DisplayValue, or a rebuilt number equal
                                          // to the DisplayValue text, requests no write.
                                          if (!string.IsNullOrEmpty(oldValue) && !oldValue.Equals(bitValue.ToString()))
                                          {
                                              if (_itemFlag.Item.ValueType == (int)ItemType.BitEnumerate)
                                              {
                                                  if (_itemFlag.Item.ReadWriteProperty == (short)RWType.RW
                                                      || _itemFlag.Item.ReadWriteProperty == (short)RWType.WOnly
                                                      || _itemFlag.Item.ReadWriteProperty == (short)RWType.RWParaErase
                                                      || _itemFlag.Item.ReadWriteProperty == (short)RWType.TrendReport)
                                                  {
                                                      // Only BitEnumerate items with one of the four
                                                      // writable access types take the new text;
                                                      // WriteSegment is OR-ed into RequestToProduct, so
                                                      // other request flags stay set.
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
        /// Repoints ItemFlags at the device's pair and fills one BitDetail per ItemList entry from
        /// the top bit down: the first entry becomes B15, the second B14, and so on, so BitDetails
        /// needs at least as many entries as ItemList.
        /// </summary>
        private void GetBitDetails(ushort neqNo)
        {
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
                            index++;
                        }
                    }
                }
            }
        }
    }
}

/*
 * Keeps, for each device in a flag list, three bit-mapped items (0408H, 0409H, 040AH) and mirrors
 * each item's value into per-bit status entries. The constructor builds one item set per DevFlag.
 * DevNo picks which set ItemFlags exposes, and GetBitDetails labels those bits and loads their
 * status whenever DevNo changes. Item value changes flow down into each bit's Status. User toggles
 * of writable bits flow back up as a new value plus a write request flag on the item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalvilioDBase;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace DesktopApp.Views.UserControls.MonitorControls {
    public partial class QPM1MonitorData : ObservableObject {
        [ObservableProperty]
        private ushort _devNo;

        [ObservableProperty]
        private ObservableCollection<ItemFlag>? _itemFlags;

        [ObservableProperty]
        private ObservableCollection<ObservableCollection<ItemFlag>>? _devItemFlags;

        /// <summary>
        /// DevItemFlags is indexed by position in devFlags, so DevNo selects a device by its order
        /// in the list; the number parsed from Content is only passed on to GetItemCommonInfo.
        /// </summary>
        public QPM1MonitorData(ObservableCollection<TalvilioDBase.DevFlag> devFlags) {
            DevItemFlags = [];
            foreach(var item in devFlags) {
                ushort eqNo = 0;
                // Digits are pulled out of Content and joined, e.g. "EQ-12" gives "12" and so 12.
                // With no digits, or a number above 65535, TryParse fails and eqNo is 0.
                ushort.TryParse(new string(item.Content.Where(char.IsNumber).ToArray()), out eqNo);
                DevItemFlags.Add(GetInitDevMonitor(eqNo));
            }
            // DevNo starts at 0, which raises no change, so device 0's bits are set up here.
            GetBitDetails(DevNo);
        }

        partial void OnDevNoChanged(ushort value) {
            GetBitDetails(value);
        }

        /// <summary>
        /// Builds the three items for one device and wires two event links between each item and
        /// its BitDetails. The handlers capture this local collection, so they stay tied to this
        /// device's items.
        /// </summary>
        private ObservableCollection<ItemFlag> GetInitDevMonitor(ushort neqNo) {
            var _ItemFlags = new ObservableCollection<ItemFlag>();
            
            ItemFlag ItemFlag408h = new ItemFlag
            {
                Item = Class.Common.QPM1.GetItemCommonInfo("0408H", neqNo)
            };
            _ItemFlags.Add(ItemFlag408h);

            ItemFlag ItemFlag409h = new ItemFlag
            {
                Item = Class.Common.QPM1.GetItemCommonInfo("0409H", neqNo),
            };
            _ItemFlags.Add(ItemFlag409h);

            ItemFlag ItemFlag40Ah = new ItemFlag
            {
                Item = Class.Common.QPM1.GetItemCommonInfo("040AH", neqNo)
            };
            _ItemFlags.Add(ItemFlag40Ah);

            // 處理通知顯示值-----------------------------------------
            void HandleBitStatus() {
                foreach (var _itemFlag in _ItemFlags) {
                    // Each Value change recomputes every bit's Status from the new value, e.g.
                    // Value 6 sets bits 1 and 2 true and the rest false. BitDetails is read when
                    // the event fires, so it uses the BitNo values that GetBitDetails assigned.
                    _itemFlag.Item.PropertyChanged += (s, t) => {
                        if (t.PropertyName == "Value") {
                            foreach (var item in _itemFlag.BitDetails) {
                                int vint = 1 << item.BitNo;
                                item.Status = ((vint & _itemFlag.Item.Value) == vint);
                            }
                        }
                    };
                }
            }
            HandleBitStatus();
            // 處理通知顯示值-------------------------------------------

            // 處理Bit指定-----------------------------------------
            void HandleBitSetting() {
                foreach (var _itemFlag in _ItemFlags) {
                    foreach (var bitDetail in _itemFlag.BitDetails) {
                        // IsBitRW is read once, at subscription. Setting Status from code, as
                        // GetBitDetails and the Value handler do, also runs this handler.
                        if (bitDetail.IsBitRW) bitDetail.PropertyChanged += async (s, e) => {
                            if (e.PropertyName == "Status") {
                                int tempreadData = (int)_itemFlag.Item.Value;

                                if (bitDetail.Status) {
                                    // The bit is set or cleared in a copy of the current value,
                                    // e.g. Value 5 with bit 2 cleared gives 1, and with bit 1 set
                                    // gives 7.
                                    tempreadData |= (1 << bitDetail.BitNo);
                                } else {
                                    tempreadData &= ~(1 << bitDetail.BitNo);
                                }

                                string displayValue = _itemFlag.Item.DisplayValue;
                                if (!string.IsNullOrEmpty(displayValue)) {
                                    // A write is requested only when the new number, as decimal
                                    // text, differs from DisplayValue and the item is a bit
                                    // enumeration with one of the writable access types.
                                    if (!displayValue.Equals(tempreadData.ToString()) && (_itemFlag.Item.ValueType == (int)ItemType.BitEnumerate)) {
                                        if (_itemFlag.Item.ReadWriteProperty is (int)RWType.RW or (int)RWType.WOnly or (int)RWType.RWParaErase or (int)RWType.TrendReport) {
                                            _itemFlag.Item.DisplayValue = tempreadData.ToString();
                                            // The new text goes into DisplayValue first; then the
                                            // WriteSegment flag is OR-ed into RequestToProduct on
                                            // a thread-pool thread, keeping any flags already set.
                                            await Task.Run(() => _itemFlag.Item.RequestToProduct |= (ushort)RequestToProductFlag.WriteSegment); //寫入
                                            Console.WriteLine("Write Bit:" + bitDetail.Content);
                                        }
                                    }
                                }
                            }
                        };
                    }
                }
            }
            HandleBitSetting();
            // 處理Bit指定---------------------------------------

            return _ItemFlags;
        }

        /// <summary>
        /// Points ItemFlags at device neqNo's set, which must be a valid index into DevItemFlags.
        /// For each item with an ItemList, it fills BitDetails from index 0 in falling bit order:
        /// entry 0 is bit 15, "B15", entry 1 is bit 14, and so on, so BitDetails needs at least as
        /// many entries as ItemList. E.g. Value 0x8001 marks entry 0 (bit 15) and entry 15 (bit 0)
        /// true.
        /// </summary>
        private void GetBitDetails(ushort neqNo) {
            ItemFlags = DevItemFlags[neqNo];
            foreach (var bitFlag in ItemFlags) {
                if (bitFlag.Item.ItemList != null) {
                    ushort bitCount = 15;
                    ushort index = 0;
                    foreach (var item in bitFlag.Item.ItemList) {
                        int vint = 1 << bitCount;
                        bitFlag.BitDetails[index].BitNo = bitCount;
                        bitFlag.BitDetails[index].Detail = item.ToString();
                        bitFlag.BitDetails[index].Status = ((vint & bitFlag.Item.Value) == vint);
                        bitFlag.BitDetails[index++].Content = $"B{bitCount--}";
                    }
                }
            }
        }
    }
}

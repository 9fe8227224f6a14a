/*
 * Reads rows from a comma-separated resource embedded in the assembly, copies each row for
 * instruments 0 to 16, and keeps DisplayValue formatted from Value through a handler on every
 * entry. Preprocessing fills only combo or bit lists and display text, with no unit, explanation
 * or version handling. GetDevModels turns register 0200H of each instrument into a flag of
 * exclusive positions. The name of the selected position becomes the model number, and it is
 * written back to the register only when the model's Change and IsValueChange are both set. Other
 * members return fixed blocks, communication defaults and feature switches.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalvilioDBase;
using TalvilioDBase.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RICUD
{
	/// <summary>
	/// Serves the RI-C□-D. The register list holds 17 copies of every row, one per instrument
	/// number 0 to 16. It has no SIF items, PLC models or firmware.
	/// </summary>
	public class Programs : ObservableObject, IDataServices
	{
		// 변수
		List<ItemCommonInfo> ALLitems = new List<ItemCommonInfo>();
		List<ItemCommonInfo> ALLSifItems = new List<ItemCommonInfo>();
		ObservableCollection<DevModel> DevModels = new ObservableCollection<DevModel>();
		string Model = Properties.Resources.ModelName;
		string SoftVersion = "V0.00";

		// 기본 값
		const string DataBase_Path = "RICUD.Datas.Data.dat";

		/// <summary>
		/// Instruments run from 0 to this value inclusive, giving 17 copies of each row.
		/// </summary>
		const ushort MaxInstrument = 16;

		/// <summary>
		/// 프로그램 시작시 데이터 베이스에서 읽어온 다음 리스트를 생성
		/// </summary>
		public Programs()
		{
			using (Stream CommonStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(DataBase_Path))
			{
				// If the resource is missing, the table stays empty and each lookup returns null.
				if (CommonStream != null)
				{
					using (StreamReader CommonSr = new StreamReader(CommonStream))
					{
						while (!CommonSr.EndOfStream)
						{
							// Same column layout as QPM1: columns 8 and 11 are skipped.
							var lines = CommonSr.ReadLine().Split(',');
							// Instrument
							for (ushort i = 0; i <= MaxInstrument; i++)
							{
								// Creates one entry per row and instrument; the entries differ
								// only in Instrument.
								ItemCommonInfo item = new ItemCommonInfo();
								item.Instrument = i;
								item.Address = lines[0];
								item.Name = Properties.Resources.ResourceManager.GetString($"Comm_{item.Address}")!;
								item.Visible = ushort.Parse(lines[1]) != 0;
								item.GroupNumber = ushort.Parse(lines[2]);
								item.BranchNumber = ushort.Parse(lines[3]);
								item.RowNumber = ushort.Parse(lines[4]);
								item.CollumNumber = ushort.Parse(lines[5]);
								// An unknown access code throws out of the constructor.
								item.ReadWriteProperty = lines[6].Trim() switch
								{
									"RW" => 0,
									"R" => 1,
									"W" => 2,
									"PRW" => 3,
									"PR" => 4,
									"PW" => 5,
									_ => throw new ArgumentException("Invalid value"),
								};
								item.ValueType = ushort.Parse(lines[7]);
								item.MinValue = long.Parse(lines[9]);
								item.MaxValue = long.Parse(lines[10]);
								item.Enable = true;
								item.Value = long.Parse(lines[12]);
								item.DefaultValue = long.Parse(lines[12]);
								item.DecimalPoint = ushort.Parse(lines[13]);
								item.ItemList = new ObservableCollection<object>();

								// Attached after the initial values are set, so only later writes
								// re-format the display text.
								item.PropertyChanged += Item_PropertyChanged;
								ALLitems.Add(item);
							}
						}
					}
				}
			}
			// Runs once over the full table after every row has been read.
			MakeAllInfo(ALLitems);
		}

		#region 업데이트 시 값 읽어와서 반영하는 함수
		void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			ItemCommonInfo? item = sender as ItemCommonInfo;
			if (item != null)
			{
				if (e.PropertyName == "RequestToProduct")
				{
					// Bit 4 requests a re-format. It is cleared first so other bits survive; for
					// example, 6 becomes 2.
					if ((item.RequestToProduct & 4) == 4)
					{
						item.RequestToProduct &= ~4;
						item.DisplayValue = CustomFormatter(item);
					}
				}
				else if (e.PropertyName == "Value")
				{
					item.DisplayValue = CustomFormatter(item);
				}
			}
		}
		#endregion

		#region 전처리
		private void MakeAllInfo(List<ItemCommonInfo> lists)
		{
			foreach (var item in lists)
			{
				MakeItemList(item);
				item.DisplayValue = CustomFormatter(item);
			}
		}

		/// <summary>
		/// ValueType 4 gets a combo list (00 to MaxValue) and ValueType 2 a bit list, B15 first.
		/// </summary>
		private void MakeItemList(ItemCommonInfo item)
		{
			// A type other than 4 or 2 keeps the empty list set by the constructor.
			ObservableCollection<object> itemList = new ObservableCollection<object>();
			if (item.ValueType == 4)
			{
				// MaxValue 3 gives four entries, suffixes _00 to _03; a missing resource adds an
				// empty string.
				for (int comboNo = 0; comboNo <= item.MaxValue; comboNo++)
				{
					itemList.Add(Properties.Resources.ResourceManager.GetString($"ItemList_{item.Address}_{comboNo:D2}") ?? "");
				}
				item.ItemList = itemList;
			}
			else if (item.ValueType == 2)
			{
				// Index 0 names bit 15, and index 15 names bit 0.
				for (int bitNo = 15; bitNo >= 0; bitNo--)
				{
					itemList.Add(Properties.Resources.ResourceManager.GetString($"ItemList_{item.Address}_{bitNo:D2}") ?? "");
				}
				item.ItemList = itemList;
			}
		}

		static string CustomFormatter(ItemCommonInfo item)
		{
			ushort dp = item.DecimalPoint;
			// With DecimalPoint 1, 1234 becomes 123.4, shown as "123.4". Three or more places
			// yield empty text.
			double newValue = item.Value / Math.Pow(10, dp);
			if (dp == 0) return newValue.ToString();
			if (dp == 1) return string.Format("{0:0.0}", newValue);
			if (dp == 2) return string.Format("{0:0.00}", newValue);
			return string.Empty;
		}

		/// <summary>
		/// DEV 모델: one flag over the model code (0200H), one position per code.
		/// </summary>
		public ObservableCollection<DevModel> GetDevModels()
		{
			for (ushort i = 0; i <= MaxInstrument; i++)
			{
				DevModel devModel = new DevModel() { Instrument = i, OptionVisible = false };
				// The positions mirror the combo entries of 0200H, and Content and Detail both
				// take the entry text.
				ItemFlag code = new ItemFlag() { Item = GetItemCommonInfo("0200H", i) };
				for (int pos = 0; pos < code.Item.ItemList.Count; pos++)
				{
					code.BitDetails[pos].IsVisible = true;
					code.BitDetails[pos].Content = code.Item.ItemList[pos].ToString();
					code.BitDetails[pos].Detail = code.Item.ItemList[pos].ToString();
				}
				devModel.ItemFlags.Add(code);

				// A write to the register re-selects the matching position, keeping the flag in
				// step with device reads.
				code.Item.PropertyChanged += (object? s, PropertyChangedEventArgs e) =>
				{
					if (e.PropertyName == "Value")
					{
						ItemFlags_Change(code);
					}
				};
				foreach (var bitDetail in code.BitDetails)
				{
					// Only a position being switched on triggers the exclusive update, so the
					// Status changes to false made inside it do not loop back.
					bitDetail.PropertyChanged += (object? s, PropertyChangedEventArgs e) =>
					{
						if (e.PropertyName == "Status" && bitDetail.Status)
						{
							// Keeps one position on, like radio buttons.
							foreach (BitDetail bit in code.BitDetails)
							{
								if (!bit.Equals(bitDetail))
								{
									bit.Status = false;
								}
							}
							DevInfo_Change(devModel);
							// Set after the recompute, marking the model as edited so that the
							// next Change writes the register back.
							devModel.IsValueChange = true;
						}
					};
				}
				// Syncs the positions from the register's current value before any edit.
				ItemFlags_Change(code);

				// Setting Change to true recomputes the model number and, after an edit, writes it
				// back.
				devModel.PropertyChanged += (object? s, PropertyChangedEventArgs e) =>
				{
					if (e.PropertyName == "Change" && devModel.Change)
					{
						DevInfo_Change(devModel);
					}
				};
				DevInfo_Change(devModel);
				DevModels.Add(devModel);
			}
			// DevModels is a field, so each call appends another 17 models to the same collection.
			return DevModels;
		}

		/// <summary>
		/// The model number is the name of the selected code. The register is written back once,
		/// when both Change and IsValueChange are set.
		/// </summary>
		private static void DevInfo_Change(DevModel devModel)
		{
			ItemFlag code = devModel.ItemFlags[0];
			// The highest position that is on, or 0 when none is on.
			int value = Math.Max(0, code.BitDetails.ToList().FindLastIndex(x => x.Status));
			devModel.ModelNumber = code.Item.ItemList[value].ToString();
			if (devModel.Change && devModel.IsValueChange)
			{
				// The value is compared first, so an unchanged selection does not write Value.
				if (code.Item.Value != value)
				{
					code.Item.Value = value;
				}
				devModel.Change = false;
				devModel.IsValueChange = false;
			}
		}

		private static void ItemFlags_Change(ItemFlag itemFlag)
		{
			for (int i = 0; i < itemFlag.BitDetails.Count; i++)
			{
				// A value past the list turns every position off.
				itemFlag.BitDetails[i].Status = i == (int)itemFlag.Item.Value;
			}
		}
		#endregion

		#region
		public ObservableCollection<PLCModel> GetPLCModels()
		{
			return new ObservableCollection<PLCModel>();
		}

		public Ecst CheckSetting(ItemCommonInfo item)
		{
			return Ecst.OK;
		}

		public short CheckWriteTimeOut(ItemCommonInfo item)
		{
			// The clear register 0000H gets 500, as its clear action uses.
			return (short)(item.Address == "0000H" ? 500 : 100);
		}

		public string GetBranchName(string id)
		{
			return Properties.Resources.ResourceManager.GetString($"BranchNumber_{id}")!;
		}

		public string GetGroupName(string id)
		{
			return Properties.Resources.ResourceManager.GetString($"GroupNumber_{id}")!;
		}

		public COMSET GetComSet()
		{
			// A new object is returned on each call, so the caller's edits stay local to it.
			return new COMSET
			{
				ProtocolList = new ObservableCollection<string>() { "Talvilio", "Modbus RTU", "Modbus ASCII" },
				Protocol = "Talvilio",
				SpeedList = new ObservableCollection<string>() { "9600", "19200", "38400", "57600" },
				Speed = "38400",
				DatabitList = new ObservableCollection<string>() { "7", "8" },
				Databit = "8",
				ParityList = new ObservableCollection<string>() { "None", "Odd", "Even" },
				Parity = "Even",
				StopbitList = new ObservableCollection<int>() { 1, 2 },
				Stopbit = 0,
				TimeOut = 100,
				Sendwait = 0,
				MaxRevWait = 1000
			};
		}

		public DevAction GetDevActionSupport(bool license)
		{
			// 라이센스 미설치시 파일, 화면 복사, 클리어, 내보내기 비활성
			return new DevAction()
			{
				Upload = true,
				Download = true,
				ComErrHistory = true,
				FileUpload = license,
				FileDownload = license,
				CopyOnScreen = license,
				LogAutoStart = true,
				PortSearch = true,
				PassUpdate = true,
				Sif = false,
				ModeChange = true,
				DataClear = license,
				ExportData = license,
				FirmwareUpdate = false,
			};
		}

		public ItemCommonInfo GetItemCommonInfo(string address, int eqNo)
		{
			// Returns null when no entry has both this address and this instrument.
			return ALLitems.Find(x => x.Instrument == eqNo && x.Address == address);
		}

		public List<ItemCommonInfo> GetItemCommonInfos()
		{
			// This is the table's own list, so changes the caller makes to it reach this class.
			return ALLitems;
		}

		public List<ItemCommonInfo> GetSifItemCommonInfos()
		{
			return ALLSifItems;
		}

		public string GetSoftVersion()
		{
			return SoftVersion;
		}

		public List<(string, ushort, short)> GetMonitorItems()
		{
			// Each block is a start address and a count: 0100H with 7 covers 0100H to 0106H.
			return new List<(string, ushort, short)>
			{
				("0003H", 1, 100),
				("0100H", 7, 100),
			};
		}

		public List<List<(ItemCommonInfo, bool)>> GetGraphItems()
		{
			List<List<(ItemCommonInfo, bool)>> graphItems = new List<List<(ItemCommonInfo, bool)>>();
			// Plots three measured registers per instrument, for instruments 0 to 16.
			for (int i = 0; i <= MaxInstrument; i++)
			{
				graphItems.Add(new List<(ItemCommonInfo, bool)>
				{
					(GetItemCommonInfo("0100H", i), true),
					(GetItemCommonInfo("0101H", i), true),
					(GetItemCommonInfo("0102H", i), true),
				});
			}
			return graphItems;
		}

		public List<(string, ushort, short)> GetRWItems()
		{
			return new List<(string, ushort, short)>
			{
				("0106H", 1, 100),
				("0200H", 1, 100),
			};
		}

		public ObservableCollection<ClearDetail> GetDevClearModels()
		{
			return new ObservableCollection<ClearDetail>()
			{
				new ClearDetail(){
					ClearContent = Properties.Resources.Action_Clear_00,
					ClearNote = Properties.Resources.Action_Clear_00_Note,
					ClearItemsInfo = new List<(string, int, short)>() { ("0000H", 1, 500) },
					UpdateItems = GetMonitorItems()
				},
			};
		}

		public string GetModelName()
		{
			return Model;
		}

		public void RequestUpdate(List<(string, ushort, short)> BlockItems, ushort EqNo)
		{
			List<ItemCommonInfo> RWItems = new List<ItemCommonInfo>();
			foreach (var blockItem in BlockItems)
			{
				// Each block covers consecutive addresses from its start; missing ones are skipped.
				int address = Convert.ToInt32(blockItem.Item1.Substring(0, 4), 16);
				for (int i = 0; i < blockItem.Item2; i++)
				{
					// The address is re-formatted as four upper-case hex digits, so ("0100H", 7)
					// looks up 0100H to 0106H.
					ItemCommonInfo item = GetItemCommonInfo($"{address + i:X4}H", EqNo);
					if (item != null)
					{
						RWItems.Add(item);
					}
				}
			}
			// Only these entries are re-formatted and have their lists rebuilt.
			MakeAllInfo(RWItems);
		}

		public List<(string, ushort, short)> RequestUpdateItems(ItemCommonInfo item)
		{
			// No extra blocks are requested after a write.
			return new List<(string, ushort, short)>();
		}

		public ObservableCollection<Firmware> GetFirmwares()
		{
			return new ObservableCollection<Firmware>();
		}
		#endregion
	}
}

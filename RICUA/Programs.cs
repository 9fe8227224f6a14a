/*
 * Builds the register table for one device model from a comma-separated resource embedded in the
 * assembly, and keeps each entry's display text in step with its value. The constructor creates
 * one entry per row and instrument, then MakeAllInfo fills combo or bit lists, display text, unit
 * and explanation. A handler on every entry re-formats the display text when Value changes or when
 * RequestToProduct carries bit 4. GetDevModels wraps register 0001H of each instrument in a flag
 * of exclusive positions that set the model number shown. The other members return fixed block
 * lists, communication defaults and feature switches.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using TalvilioDBase;
using TalvilioDBase.Helpers;
using TalvilioDBase.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;

namespace RICUA
{
	/// <summary>
	/// Serves the RI-C□-2A model. The register list holds 17 copies of every row, one per
	/// instrument number 0 to 16. It has no SIF items, PLC models or firmware.
	/// </summary>
	public class Programs : ObservableObject, IDataServices
	{
		// 변수
		List<ItemCommonInfo> ALLitems = new List<ItemCommonInfo>();
		List<ItemCommonInfo> ALLSifItems = new List<ItemCommonInfo>();
		ObservableCollection<DevModel> DevModels = new ObservableCollection<DevModel>();
		string Model = Properties.Resources.ModelName;
		/// <summary>
		/// MakeDisplay replaces this default when it formats register 0201H.
		/// </summary>
		string SoftVersion = "V0.00";

		// 기본 값
		const string DataBase_Path = "RICUA.Datas.Data.dat";

		/// <summary>
		/// Instruments run from 0 to this value inclusive, so every loop over instruments makes 17
		/// passes.
		/// </summary>
		const ushort MaxInstrument = 16;

		/// <summary>
		/// 프로그램 시작시 데이터 베이스에서 읽어온 다음 단위 변환 처리
		/// 프로그램 내부 리스트, 콤보 박스로 사용할 리스트등을 동적으로 생성
		/// </summary>
		public Programs()
		{
			// 데이터 베이스를 읽어와서 모델별 데이터 항목을 생성
			using (Stream CommonStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(DataBase_Path))
			{
				// If no resource has that name, the table stays empty and each later lookup by
				// address returns null.
				if (CommonStream != null)
				{
					using (StreamReader CommonSr = new StreamReader(CommonStream))
					{
						while (!CommonSr.EndOfStream)
						{
							// Same columns as QPM1: 0 to 7, 9, 10, 12 and 13.
							var lines = CommonSr.ReadLine().Split(',');
							// Instrument
							for (ushort i = 0; i <= MaxInstrument; i++)
							{
								// Each row is copied once per instrument. A file of N rows
								// therefore yields 17 times N entries that share address, limits
								// and defaults but differ in Instrument.
								ItemCommonInfo item = new ItemCommonInfo();
								item.Instrument = i;
								item.Address = lines[0];
								item.Name = Properties.Resources.ResourceManager.GetString($"Comm_{item.Address}")!;
								item.Visible = ushort.Parse(lines[1]) != 0;
								item.GroupNumber = ushort.Parse(lines[2]);
								item.BranchNumber = ushort.Parse(lines[3]);
								item.RowNumber = ushort.Parse(lines[4]);
								item.CollumNumber = ushort.Parse(lines[5]);
								// An unknown access code throws, and the exception leaves the
								// constructor.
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
								// Value and DefaultValue both start from column 12. The handler is
								// attached only afterwards, so these assignments do not reach
								// Item_PropertyChanged.
								item.Value = long.Parse(lines[12]);
								item.DefaultValue = long.Parse(lines[12]);
								item.DecimalPoint = ushort.Parse(lines[13]);
								item.ItemList = new ObservableCollection<object>();

								// Every entry gets this handler, so any later write to Value
								// re-formats that entry's display text.
								item.PropertyChanged += Item_PropertyChanged;

								ALLitems.Add(item);
							}
						}
					}
				}
			}

			// Lists, display text, units and explanations are filled in one pass, and only after
			// all rows have been read.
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
					// Bit 4 asks for a display refresh. It is cleared before MakeDisplay so the
					// request is handled once and the other bits are kept; for example, 6 becomes
					// 2.
					if ((item.RequestToProduct & 4) == 4)
					{
						item.RequestToProduct &= ~4;
						MakeDisplay(item);
					}
				}
				else if (e.PropertyName == "Value")
				{
					MakeDisplay(item);
				}
			}
		}
		#endregion

		/// <summary>
		/// 데이터를 읽어와서 전처리 해주는 함수들
		/// </summary>
		#region 전처리
		private void MakeAllInfo(List<ItemCommonInfo> lists)
		{
			// Each item is processed in this order: list, display text, unit, explanation.
			// MakeDisplay also updates SoftVersion when it reaches 0201H.
			foreach (var item in lists)
			{
				MakeItemList(item);
				MakeDisplay(item);
				MakeUnit(item);
				MakeExplanation(item);
			}
		}

		/// <summary>
		/// ValueType 4 gets a combo list (00 to MaxValue) and ValueType 2 a bit list, bit 15 first.
		/// </summary>
		private void MakeItemList(ItemCommonInfo item)
		{
			// Other value types keep the empty list the constructor assigned.
			if (item.ValueType == 4 ||
				item.ValueType == 2)
			{
				ObservableCollection<object> itemList = new ObservableCollection<object>();
				if (item.ValueType == 4)
				{
					// MaxValue 2 gives three entries, with resource suffixes _00, _01 and _02. A
					// missing resource adds an empty string, so list positions stay aligned with
					// values.
					for (int comboNo = 0; comboNo <= item.MaxValue; comboNo++)
					{
						itemList.Add(Properties.Resources.ResourceManager.GetString($"ItemList_{item.Address}_{comboNo:D2}") ?? "");
					}
				}
				else
				{
					// Index 0 of the list names bit 15, and index 15 names bit 0.
					for (int bitNo = 15; bitNo >= 0; bitNo--)
					{
						itemList.Add(Properties.Resources.ResourceManager.GetString($"ItemList_{item.Address}_{bitNo:D2}") ?? "");
					}
				}
				item.ItemList = itemList;
			}
		}

		private void MakeExplanation(ItemCommonInfo item)
		{
			// Explanations are filled only for instrument 1.
			if (item.Instrument == 1)
			{
				item.Explanation = Properties.Resources.ResourceManager.GetString($"Explanation_{item.Address}")!;
			}
		}

		private void MakeDisplay(ItemCommonInfo item)
		{
			// Only register 0201H is formatted as a version, and its text also becomes SoftVersion
			// with a leading V.
			if (item.Address.Equals("0201H"))
			{
				item.DisplayValue = MakeVersion(item.Value);
				SoftVersion = "V" + item.DisplayValue;
			}
			else
			{
				item.DisplayValue = CustomFormatter(item);
			}
		}

		/// <summary>
		/// Takes the value as four hex digits. A leading 0 digit gives a one-digit major part from
		/// the second digit; otherwise the first two digits are read as hex. The last two hex
		/// digits become a two-digit decimal minor part. For example, 0x0105 gives "1.05" and
		/// 0x120A gives "18.10".
		/// </summary>
		public string MakeVersion(long value)
		{
			string sRet;
			sRet = API.LongToHex(value, 4);
			if (API.Mid(sRet, 1, 1) == "0")
			{
				sRet = API.Mid(sRet, 2, 1) + "." + API.Right("00" + API.ConvHexToInt(API.Right(sRet, 2)).ToString(), 2);
			}
			else
			{
				sRet = API.ConvHexToInt(API.Mid(sRet, 1, 2)).ToString() + "." + API.Right("00" + API.ConvHexToInt(API.Right(sRet, 2)).ToString(), 2);
			}
			return sRet;
		}

		/// <summary>
		/// 0010H to 001DH take Unit_01 to Unit_14 in order; other addresses have no unit.
		/// </summary>
		private void MakeUnit(ItemCommonInfo item)
		{
			string value = string.Empty;
			// The first four characters are read as hex, so "0012H" gives 0x12 and maps to Unit_03
			// (0x12 minus 0x0F is 3).
			UInt32 address = Convert.ToUInt32(item.Address.Substring(0, 4), 16);
			if (address >= 0x10 && address <= 0x1D)
			{
				value = Properties.Resources.ResourceManager.GetString($"Unit_{address - 0x0F:D2}")!;
			}
			item.Unit = value;
		}

		static string CustomFormatter(ItemCommonInfo item)
		{
			// A Value equal to long.MinValue marks "no value" and yields empty text.
			if (double.IsNaN(item.Value) || item.Value == long.MinValue) return string.Empty;

			ushort dp = item.DecimalPoint;
			// The value is scaled by its decimal places: 1234 with DecimalPoint 2 gives 12.34,
			// shown as "12.34". More than five places yields empty text.
			double newValue = item.Value / Math.Pow(10, dp);
			if (dp == 0) return newValue.ToString();
			if (dp == 1) return string.Format("{0:0.0}", newValue);
			if (dp == 2) return string.Format("{0:0.00}", newValue);
			if (dp == 3) return string.Format("{0:0.000}", newValue);
			if (dp == 4) return string.Format("{0:0.0000}", newValue);
			if (dp == 5) return string.Format("{0:0.00000}", newValue);

			return string.Empty;
		}

		/// <summary>
		/// DEV 모델 표시 관련 함수
		/// </summary>
		public ObservableCollection<DevModel> GetDevModels()
		{
			// Instruments 0 to 16 each get a DEV model, as in QPM1.
			for (ushort i = 0; i <= MaxInstrument; i++)
			{
				// Each instrument gets its own helper object, which the handlers below capture so
				// they act only on that instrument's model.
				Programs_DevFunc devFunc = new Programs_DevFunc() { devModel = new DevModel() };

				devFunc.devModel.Instrument = i;
				devFunc.devModel.OptionVisible = false; // 없음

				devFunc.devModel.ItemFlags = new ObservableCollection<ItemFlag>();
				try
				{
					// ItemFlags[0] TYPE: the three positions of 0001H
					ItemFlag Type = new ItemFlag() { Item = ALLitems.Find(x => x.Instrument == i && x.Address == "0001H") };
					// There is one position per combo entry of 0001H. Status starts on for the
					// position whose index equals the register value.
					for (int n = 0; n < Type.Item.ItemList.Count; n++)
					{
						Type.BitDetails[n].IsVisible = true;
						Type.BitDetails[n].Content = Type.Item.ItemList[n].ToString();
						Type.BitDetails[n].Status = Type.Item.Value == n;
						Type.BitDetails[n].Detail = Type.Item.ItemList[n].ToString();
					}
					devFunc.devModel.ItemFlags.Add(Type);

					foreach (ItemFlag itemFlag in devFunc.devModel.ItemFlags)
					{
						// A write to the register re-selects the matching position, keeping the
						// flag in step with values read from the device.
						itemFlag.Item.PropertyChanged += ((object? s, PropertyChangedEventArgs e) => {
							if (e.PropertyName == "Value")
							{
								ItemFlags_Change(itemFlag);
							}
						});

						foreach (var bitDetail in itemFlag.BitDetails)
						{
							// Only a position being switched on acts: it turns the others off,
							// recomputes the model number and marks the model as edited.
							bitDetail.PropertyChanged += ((object? s, PropertyChangedEventArgs e) => {
								if (e.PropertyName == "Status" && bitDetail.Status)
								{
									Status_Change(itemFlag, bitDetail);
									devFunc.DevInfo_Change();
									devFunc.devModel!.IsValueChange = true;
								}
							});
						}
						// Syncs the positions from the current register value before any edit.
						ItemFlags_Change(itemFlag);
					}

					// Setting Change to true later recomputes the model number and, after an edit,
					// writes the register back.
					devFunc.devModel.PropertyChanged += devFunc.DevInfo_PropertyChanged;

					devFunc.DevInfo_Change();

					DevModels.Add(devFunc.devModel);
				}
				catch (Exception ex)
				{
					// 예외 처리
				}
			}
			// DevModels is a field, so each call appends another 17 models to the same collection
			// it returns.
			return DevModels!;
		}

		private class Programs_DevFunc
		{
			public DevModel? devModel;

			public void DevInfo_PropertyChanged(object? s, PropertyChangedEventArgs e)
			{
				if (e.PropertyName == "Change" && devModel!.Change)
				{
					DevInfo_Change();
				}
			}

			public void DevInfo_Change()
			{
				// Position 1 on gives value 1, and the model number shown becomes "RI-C1-2A".
				long value = Get_ItemFlags_Value(devModel!.ItemFlags[0]);
				// The position fills the □ of the model name: value 1 gives RI-C1-2A. A value
				// past the list shows □.
				devModel.ModelNumber = string.Format("RI-C{0}-2A", value < devModel.ItemFlags[0].Item.ItemList.Count ? value.ToString() : "□");
				// Written back once, only when both Change and IsValueChange are set.
				if (devModel.Change && devModel.IsValueChange)
				{
					// The value is compared first, so an unchanged selection does not write Value.
					if (devModel.ItemFlags[0].Item.Value != value)
					{
						devModel.ItemFlags[0].Item.Value = value;
					}
					devModel.Change = false;
					devModel.IsValueChange = false;
				}
			}
		}

		// 동작에 따른 변경 값이 넘어오는 것을 적용시키도록 하는 함수
		private static void ItemFlags_Change(ItemFlag itemFlag)
		{
			for (int i = 0; i < itemFlag.BitDetails.Count; i++)
			{
				// A value of 2 turns index 2 on and every other index off. A value past the list
				// turns every position off.
				itemFlag.BitDetails[i].Status = i == (int)itemFlag.Item.Value;
			}
		}

		// 변경시 동작하는 함수
		private static void Status_Change(ItemFlag itemFlag, BitDetail bitDetail)
		{
			foreach (BitDetail bit in itemFlag.BitDetails)
			{
				// Positions turned off here raise Status changes, but the handler above ignores a
				// false Status, so this does not cascade.
				if (!bit.Equals(bitDetail))
				{
					bit.Status = false;
				}
			}
		}

		// 항목의 값을 레지스터 값으로 변경시켜주는 함수
		private static long Get_ItemFlags_Value(ItemFlag itemFlag)
		{
			// The last position that is on wins. When none is on, the result is 0.
			long value = 0;
			for (int i = 0; i < itemFlag.BitDetails.Count; i++)
			{
				if (itemFlag.BitDetails[i].Status)
				{
					value = i;
				}
			}
			return value;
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
			// Register 0000H gets 500, as the clear action that writes it.
			return (short)(item.Address == "0000H" ? 500 : 100);
		}

		// 기기 관련 다양한 정보를 출력
		public string GetBranchName(string id) // 구분값으로 표시할 문자열 반환
		{
			string name = $"BranchNumber_{id}";
			return Properties.Resources.ResourceManager.GetString(name)!;
		}

		public COMSET GetComSet()
		{
			// A fresh object is returned on each call, so edits the caller makes to it do not
			// carry over to the next call.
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
			DevAction devActionSupport = new DevAction();
			// 라이센스 설치시 기능 활성, 미설치시 일부 비활성
			devActionSupport.Upload = true;
			devActionSupport.Download = true;
			devActionSupport.ComErrHistory = true;
			devActionSupport.FileUpload = license;
			devActionSupport.FileDownload = license;
			devActionSupport.CopyOnScreen = license;
			devActionSupport.LogAutoStart = true;
			devActionSupport.PortSearch = true;
			devActionSupport.PassUpdate = true;
			devActionSupport.Sif = false;
			devActionSupport.ModeChange = true;
			devActionSupport.DataClear = license;
			devActionSupport.ExportData = license;
			devActionSupport.FirmwareUpdate = false;
			return devActionSupport;
		}

		public string GetGroupName(string id) // 그룹 값으로 표시할 문자열 반환
		{
			string name = $"GroupNumber_{id}";
			return Properties.Resources.ResourceManager.GetString(name)!;
		}

		public ItemCommonInfo GetItemCommonInfo(string address, int eqNo)
		{
			// Returns null when no entry matches both address and instrument.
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
			// A block is a start address and a register count, as RequestUpdate expands them:
			// 0100H with 9 covers 0100H to 0108H.
			return new List<(string, ushort, short)>
			{
				("0100H", 9, 100),
			};
		}

		public List<List<(ItemCommonInfo, bool)>> GetGraphItems()
		{
			// Builds one list per instrument from 0 to 16, each holding the same four addresses
			// for that instrument.
			List<List<(ItemCommonInfo, bool)>> graphItems = new List<List<(ItemCommonInfo, bool)>>();
			for (int i = 0; i <= MaxInstrument; i++)
			{
				// The measured values are plotted, the outputs are added unplotted.
				graphItems.Add(new List<(ItemCommonInfo, bool)>
				{
					(GetItemCommonInfo("0101H", i), true),
					(GetItemCommonInfo("0102H", i), true),
					(GetItemCommonInfo("0105H", i), false),
					(GetItemCommonInfo("0106H", i), false),
				});
			}
			return graphItems;
		}

		public List<(string, ushort, short)> GetRWItems()
		{
			return new List<(string, ushort, short)>
			{
				("0000H", 8, 100),
				("0010H", 16, 100),
				("0200H", 2, 100),
			};
		}

		public ObservableCollection<ClearDetail> GetDevClearModels()
		{
			return new ObservableCollection<ClearDetail>()
			{
				// GROUP 1
				new ClearDetail(){
					ClearContent = Properties.Resources.Action_Clear_00,
					ClearNote = Properties.Resources.Action_Clear_00_Note,
					ClearItemsInfo = new List<(string, int, short)>() { ("0000H", 0x3655, 500) },
					UpdateItems = new List<(string, ushort, short)> {
						("0000H", 8, 100),
						("0010H", 16, 100),
						("0100H", 9, 100),
					}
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
				// Expands each block into consecutive addresses from its start.
				int address = Convert.ToInt32(blockItem.Item1.Substring(0, 4), 16);
				// Each address is re-formatted as four upper-case hex digits, so ("0010H", 16)
				// looks up 0010H to 001FH.
				for (int i = 0; i < blockItem.Item2; i++)
				{
					ItemCommonInfo item = GetItemCommonInfo($"{address + i:X4}H", EqNo);
					if (item != null)
					{
						RWItems.Add(item);
					}
				}
			}
			// Only the refreshed entries are reprocessed, which rebuilds their lists, text and
			// units.
			MakeAllInfo(RWItems);
		}

		public List<(string, ushort, short)> RequestUpdateItems(ItemCommonInfo item)
		{
			// No further blocks are requested after a write.
			return new List<(string, ushort, short)>();
		}

		public ObservableCollection<Firmware> GetFirmwares()
		{
			return new ObservableCollection<Firmware>();
		}
		#endregion
	}
}

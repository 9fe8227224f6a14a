/*
 * Builds per-instrument register item tables from two embedded comma-separated resources and
 * serves them through the IDataServices queries. Items whose hex address parses into 900..916 go
 * to the SIF list and get their bit rows from the second resource. Each item then gets a choice
 * list, display text, unit and explanation. Its PropertyChanged handler rebuilds the display text
 * and records the software and hardware version strings. DEV models keep radio-style flags,
 * register values and a model-number string in step through event handlers, and PLC models show or
 * hide configuration fields on request.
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
using System.Text;

namespace QPM1
{
	public class Programs : ObservableObject, IDataServices
	{
		// 변수
		List<ItemCommonInfo> ALLitems = new List<ItemCommonInfo>();
		/// <summary>
		/// Items whose address falls inside the SIF range, kept apart from ALLitems so lookups
		/// through GetItemCommonInfo never return them.
		/// </summary>
		List<ItemCommonInfo> ALLSifItems = new List<ItemCommonInfo>();
		/// <summary>
		/// Bit rows from the SIF resource, one copy per instrument; MakeItemList reads these to
		/// build choice lists for SIF items.
		/// </summary>
		List<SifBit> ALLSifBits = new List<SifBit>();
		ObservableCollection<DevModel> DevModels = new ObservableCollection<DevModel>();
		ObservableCollection<PLCModel> PLCModels = new ObservableCollection<PLCModel>();
		ObservableCollection<Firmware> Firmwares = new ObservableCollection<Firmware>();
		string Model = Properties.Resources.ModelName;
		/// <summary>
		/// Overwritten by MakeDisplay whenever a software version register is formatted; returned
		/// by GetSoftVersion.
		/// </summary>
		string SoftVersion = "V0.00";
		string HardVersion = "V0.00";

		// 기본 값
		const string Product_Name = "QPM1";
		/// <summary>
		/// Manifest resource names, resolved against the executing assembly; a missing resource
		/// yields a null stream and the matching load step is skipped.
		/// </summary>
		const string DataBase_Path = "QPM1.Datas.Data.dat";
		const string SifDataBase_Path = "QPM1.Datas.SifData.dat";
		const string Firmware_Path = "QPM1.Firmwares.QPM1.hex";

		/// <summary>
		/// Loops compare with &lt;=, so instruments 0 through 16 are built, 17 copies of every
		/// register.
		/// </summary>
		const ushort MaxInstrument = 16;
		/// <summary>
		/// GetPLCModels loops with &lt;, giving 16 PLC models.
		/// </summary>
		const ushort MaxPLCModel = 16;

		// SIF 관련
		const ushort SIFAddrStart = 900;
		/// <summary>
		/// Both bounds are inclusive and compared against the hex-parsed address, so "0384H" (900)
		/// and "0394H" (916) are both SIF.
		/// </summary>
		const ushort SIFAddrStop = 916;
		const bool SIFMasterSupport = false;

		/// <summary>
		/// 프로그램 시작시 데이터 베이스에서 읽어온 다음 단위 변환 처리
		/// 프로그램 내부 리스트, 콤보 박스로 사용할 리스트등을 동적으로 생성
		/// </summary>
		public Programs()
		{
			// 데이터 베이스를 읽어와서 모델별 데이터 항목을 생성
			using (Stream CommonStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(DataBase_Path))
			{
				// Without the resource no items are created and every later lookup finds nothing.
				if (CommonStream != null)
				{
					using (StreamReader CommonSr = new StreamReader(CommonStream))
					{
						while (!CommonSr.EndOfStream)
						{
							// Each line is one register: column 0 address, 1 visibility, 2 to 5
							// group, branch, row and column, 6 access code, 7 value type, 9 and 10
							// limits, 12 default, 13 decimal places.
							var lines = CommonSr.ReadLine().Split(',');
							// Instrument
							for (ushort i = 0; i <= MaxInstrument; i++)
							{
								// A fresh item per instrument, so a 100-line resource yields 1700
								// items.
								ItemCommonInfo item = new ItemCommonInfo();
								item.Instrument = i;
								item.Address = lines[0];
								// Display name comes from the resource key "Comm_" plus the
								// address; a missing key leaves null despite the null-forgiving
								// operator.
								item.Name = Properties.Resources.ResourceManager.GetString($"Comm_{item.Address}")!;
								// Any non-zero number makes the item visible.
								item.Visible = ushort.Parse(lines[1]) != 0;
								item.GroupNumber = ushort.Parse(lines[2]);
								item.BranchNumber = ushort.Parse(lines[3]);
								item.RowNumber = ushort.Parse(lines[4]);
								item.CollumNumber = ushort.Parse(lines[5]);
								// An unknown access code throws out of the constructor, so one bad
								// line stops the whole object from being built.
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
								// Value and DefaultValue both start from column 12.
								item.Value = long.Parse(lines[12]);
								item.DefaultValue = long.Parse(lines[12]);
								item.DecimalPoint = ushort.Parse(lines[13]);
								// A non-null empty list is needed because MakeItemList only fills
								// items whose ItemList is not null.
								item.ItemList = new ObservableCollection<object>();
								
								// Subscribed before MakeAllInfo runs, so the Value and
								// RequestToProduct changes made during preprocessing already reach
								// Item_PropertyChanged.
								item.PropertyChanged += Item_PropertyChanged;

								// Only the first four characters are parsed as hex, dropping the
								// trailing H; "03E8H" gives 1000 and goes to ALLitems.
								UInt32 address = Convert.ToUInt32(item.Address.Substring(0, 4), 16);
								if (address < SIFAddrStart || address > SIFAddrStop)
								{
									ALLitems.Add(item);
								}
								else
								{
									ALLSifItems.Add(item);
								}
							}
						}
					}
				}
			}

			// SIF bit rows: column 0 register address, 1 row, 2 bit, 3 check flag, 4 byte.
			using (Stream CommonStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(SifDataBase_Path))
			{
				if (CommonStream != null)
				{
					using (StreamReader CommonSr = new StreamReader(CommonStream))
					{
						while (!CommonSr.EndOfStream)
						{
							var lines = CommonSr.ReadLine().Split(',');
							// Instrument
							for (ushort i = 0; i <= MaxInstrument; i++)
							{
								SifBit sifItem = new SifBit();
								sifItem.Instrument = i;
								sifItem.Address = lines[0];
								sifItem.RowNumber = ushort.Parse(lines[1]);
								string? defName = string.Empty;
								// Row 7 looks up "SifComm_S_0007" first and falls back to
								// "SifComm_M_0007" if that is null or empty.
								defName = Properties.Resources.ResourceManager.GetString($"SifComm_S_{sifItem.RowNumber:D4}");
								if (defName == null || defName == string.Empty)
								{
									defName = Properties.Resources.ResourceManager.GetString($"SifComm_M_{sifItem.RowNumber:D4}");
								}
								sifItem.Name = defName!;
								sifItem.BitNumber = ushort.Parse(lines[2]);
								// Only the exact value 1 marks the bit as checked.
								sifItem.BitCheck = ushort.Parse(lines[3]) == 1;
								sifItem.ByteNumber = ushort.Parse(lines[4]);
								ALLSifBits.Add(sifItem);
							}
						}
					}
				}
			}

			// Instrument
			for (ushort i = 0; i <= MaxInstrument; i++)
			{
				// Runs after both resources are loaded because MakeItemList needs ALLSifBits for
				// SIF bit-field items; normal and SIF items of one instrument are preprocessed
				// together.
				var infos = ALLitems.FindAll(x => x.Instrument == i).Concat(ALLSifItems.FindAll(x => x.Instrument == i)).ToList();
				MakeAllInfo(infos);
			}
		}

		#region 업데이트 시 값 읽어와서 반영하는 함수
		/// <summary>
		/// Shared handler for every item, attached in the constructor.
		/// </summary>
		void Item_PropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			ItemCommonInfo? item = sender as ItemCommonInfo;
			if (item != null)
			{
				if (e.PropertyName == "RequestToProduct")
				{
					// Tests only the bit with value 4 and clears just that bit before redrawing,
					// so one request is served once and other request bits are kept.
					if ((item.RequestToProduct & 4) == 4)
					{
						item.RequestToProduct &= ~4;
						MakeDisplay(item);
					}
				}
				else if (e.PropertyName == "Value")
				{
					// Any Value change refreshes DisplayValue, and for version registers also
					// SoftVersion or HardVersion.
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
			// Order per item: choice list, display text, unit, explanation; each step depends only
			// on fields set at load time or by earlier steps.
			foreach (var item in lists)
			{
				MakeItemList(item);
				MakeDisplay(item);
				MakeUnit(item);
				MakeExplanation(item);
			}
		}

		private void MakeItemList(ItemCommonInfo item)
		{
			// Type 4 gets one entry per selectable value and type 2 one entry per bit; other types
			// keep their existing list.
			if (item.ValueType == 4 ||
				item.ValueType == 2)
			{
				if (item.ItemList != null)
				{
					ObservableCollection<object> itemList = new ObservableCollection<object>();
					if (item.ValueType == 4)
					{
						// MaxValue is inclusive, so MaxValue 3 produces keys _00 to _03 and four
						// entries; missing keys become empty strings, keeping indexes aligned with
						// values.
						for (int comboNo = 0; comboNo <= item.MaxValue; comboNo++)
						{
							itemList.Add(Properties.Resources.ResourceManager.GetString($"ItemList_{item.Address}_{comboNo:D2}") ?? "");
						}
					}
					else if (item.ValueType == 2)
					{
						UInt32 address = Convert.ToUInt32(item.Address.Substring(0, 4), 16);
						if (address < SIFAddrStart || address > SIFAddrStop)
						{
							// Bits run from 15 down to 0, so list index 0 holds the label for bit
							// 15.
							for (int bitNo = 15; bitNo >= 0; bitNo--)
							{
								itemList.Add(Properties.Resources.ResourceManager.GetString($"ItemList_{item.Address}_{bitNo:D2}") ?? "");
							}
						}
						else
						{
							// SIF bit fields list SifBit objects of the same address and
							// instrument, ordered by row, instead of strings.
							var sels = ALLSifBits.FindAll(sifItem => (sifItem.Address == item.Address) && (sifItem.Instrument == item.Instrument));
							var sortedsels = sels.OrderBy(x => x.RowNumber).ToList();
							foreach (SifBit sel in sortedsels)
							{
								itemList.Add(sel);
							}
						}
					}
					// Replaces the collection rather than filling the old one, so bindings see a
					// new ItemList.
					item.ItemList = itemList;
				}
			}
		}

		private void MakeExplanation(ItemCommonInfo item)
		{
			// Explanations are filled only for instrument 1 and non-SIF items; all other items
			// keep the explanation they already have.
			if (item.Instrument == 1)
			{
				UInt32 address = Convert.ToUInt32(item.Address.Substring(0, 4), 16);
				if (address < SIFAddrStart || address > SIFAddrStop)
				{
					item.Explanation = Properties.Resources.ResourceManager.GetString($"Explanation_{item.Address}")!;
				}
			}

		}

		private void MakeDisplay(ItemCommonInfo item)
		{
			// Hardware version register; the formatted text also becomes HardVersion with a "V"
			// prefix.
			if (item.Address.Equals("04BFH"))
			{
				item.DisplayValue = MakeVersion(item.Value);
				HardVersion = "V" + item.DisplayValue;
			}
			else if (item.Address.Equals("0001H") || item.Address.Equals("04BDH"))
			{
				item.DisplayValue = MakeVersion(item.Value);
				SoftVersion = "V" + item.DisplayValue;
			}
			else if (item.Address.Equals("04BEH"))
			{
				// Pads the hex text to at least four characters and keeps the last four; a value
				// of 0x0415 gives month "04", day "15" and display "0415".
				string sTemp = API.Right("0000" + API.ConvLongToHex(item.Value), 4);
				string month = sTemp.Substring(0, 2);
				string day = sTemp.Substring(2, 2);
				item.DisplayValue = string.Format("{0}{1}", month, day);
			}
			else
			{
				// Every other address is scaled by its decimal places in CustomFormatter.
				item.DisplayValue = CustomFormatter(item);
			}
		}

		/// <summary>
		/// Formats a register as major.minor from four hex digits: a leading 0 digit gives a
		/// one-digit major, otherwise the first two hex digits convert to decimal; the last two
		/// always convert to a two-digit decimal minor. Example: 0x0102 gives "1.02", 0x1005 gives
		/// "16.05".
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
		/// Only the five listed addresses get a unit; every other item has its Unit set to empty,
		/// even if it had one before.
		/// </summary>
		private void MakeUnit(ItemCommonInfo item)
		{
			string value = string.Empty;
			switch (item.Address)
			{
				case "01F4H": case "01F5H": case "0385H":
					value = Properties.Resources.Unit_09;
					break;
				case "0386H":
					value = Properties.Resources.Unit_10;
					break;
				case "04A4H":
					value = Properties.Resources.Unit_11;
					break;
				default:
					break;
			}
			item.Unit = value;
		}

		static string CustomFormatter(ItemCommonInfo item)
		{
			// long.MinValue marks a value with no display and yields an empty string.
			if (double.IsNaN(item.Value) || item.Value == long.MinValue) return string.Empty;

			ushort dp = item.DecimalPoint;
			// Value 1234 with 2 decimal places becomes 12.34 and is shown as "12.34"; formatting
			// follows the current culture.
			double newValue = item.Value / Math.Pow(10, dp);
			if (dp == 0) return newValue.ToString();
			if (dp == 1) return string.Format("{0:0.0}", newValue);
			if (dp == 2) return string.Format("{0:0.00}", newValue);
			if (dp == 3) return string.Format("{0:0.000}", newValue);
			if (dp == 4) return string.Format("{0:0.0000}", newValue);
			if (dp == 5) return string.Format("{0:0.00000}", newValue);

			// Decimal places above 5 display as empty.
			return string.Empty;
		}

		/// <summary>
		/// DEV 모델 표시 관련 함수
		/// </summary>
		public ObservableCollection<DevModel> GetDevModels()
		{
			// Instruments 0 to 16 each get a DEV model, as the item lists do.
			for (ushort i = 0; i <= MaxInstrument; i++)
			{
				// The holder object is captured by the event lambdas below, so each instrument's
				// handlers work on its own DevModel.
				Programs_DevFunc devFunc = new Programs_DevFunc() { devModel = new DevModel() };

				devFunc.devModel.Instrument = i;
				devFunc.devModel.OptionVisible = false; // 없음

				devFunc.devModel.ItemFlags = new ObservableCollection<ItemFlag>();
				try
				{
					// ItemFlags[0] INPUT
					ItemFlag Input = new ItemFlag() { Item = ALLitems.Find(x => x.Instrument == i && x.Address== "04B8H") };
					// Find returns the register for this instrument; the INPUT flag exposes only
					// positions 0 and 5, each active when Value equals its index.
					if (Input.Item.ItemList != null)
					{
						// BitDetails must already hold at least six entries; an out-of-range index
						// falls into the catch and this instrument gets no DEV model.
						Input.BitDetails[0].IsVisible = true;
						Input.BitDetails[0].Content = Input.Item.ItemList[0].ToString();
						Input.BitDetails[0].Status = Input.Item.Value == 0;
						Input.BitDetails[0].Detail = Input.Item.ItemList[0].ToString();

						Input.BitDetails[5].IsVisible = true;
						Input.BitDetails[5].Content = Input.Item.ItemList[5].ToString();
						Input.BitDetails[5].Status = Input.Item.Value == 5;
						Input.BitDetails[5].Detail = Input.Item.ItemList[5].ToString();
						devFunc.devModel.ItemFlags.Add(Input);
					}

					// ItemFlags[1] OUTPUT
					ItemFlag Output = new ItemFlag() { Item = ALLitems.Find(x => x.Instrument == i && x.Address == "04B9H") };
					// OUTPUT exposes positions 0 to 2.
					if (Output.Item.ItemList != null)
					{
						Output.BitDetails[0].IsVisible = true;
						Output.BitDetails[0].Content = Output.Item.ItemList[0].ToString();
						Output.BitDetails[0].Status = Output.Item.Value == 0;
						Output.BitDetails[0].Detail = Output.Item.ItemList[0].ToString();

						Output.BitDetails[1].IsVisible = true;
						Output.BitDetails[1].Content = Output.Item.ItemList[1].ToString();
						Output.BitDetails[1].Status = Output.Item.Value == 1;
						Output.BitDetails[1].Detail = Output.Item.ItemList[1].ToString();

						Output.BitDetails[2].IsVisible = true;
						Output.BitDetails[2].Content = Output.Item.ItemList[2].ToString();
						Output.BitDetails[2].Status = Output.Item.Value == 2;
						Output.BitDetails[2].Detail = Output.Item.ItemList[2].ToString();
						devFunc.devModel.ItemFlags.Add(Output);
					}

					// ItemFlags[2] INTERLOCK
					ItemFlag Interlock = new ItemFlag() { Item = ALLitems.Find(x => x.Instrument == i && x.Address == "04BAH") };
					// INTERLOCK exposes positions 0 and 1.
					if (Interlock.Item.ItemList != null)
					{
						Interlock.BitDetails[0].IsVisible = true;
						Interlock.BitDetails[0].Content = Interlock.Item.ItemList[0].ToString();
						Interlock.BitDetails[0].Status = Interlock.Item.Value == 0;
						Interlock.BitDetails[0].Detail = Interlock.Item.ItemList[0].ToString();

						Interlock.BitDetails[1].IsVisible = true;
						Interlock.BitDetails[1].Content = Interlock.Item.ItemList[1].ToString();
						Interlock.BitDetails[1].Status = Interlock.Item.Value == 1;
						Interlock.BitDetails[1].Detail = Interlock.Item.ItemList[1].ToString();
						devFunc.devModel.ItemFlags.Add(Interlock);
					}

					foreach (ItemFlag itemFlag in devFunc.devModel.ItemFlags)
					{
						// A register value change re-selects the matching position.
						itemFlag.Item.PropertyChanged += ((object? s, PropertyChangedEventArgs e) => {
							if (e.PropertyName == "Value")
							{
								ItemFlags_Change(itemFlag);
							}
						});

						foreach (var bitDetail in itemFlag.BitDetails)
						{
							bitDetail.PropertyChanged += ((object? s, PropertyChangedEventArgs e) => {
								// Only a status turning true acts: siblings are cleared, the model
								// number is rebuilt and IsValueChange marks that the user, not the
								// register, moved the selection.
								if (e.PropertyName == "Status" && bitDetail.Status)
								{
									Status_Change(itemFlag, bitDetail);
									devFunc.DevInfo_Change();
									devFunc.devModel!.IsValueChange = true;
								}
							});
						}
						// Initial sync so statuses match the loaded values before the model is
						// shown.
						ItemFlags_Change(itemFlag);
					}

					// Setting Change on the model later pushes selected positions back into the
					// registers through DevInfo_PropertyChanged.
					devFunc.devModel.PropertyChanged += devFunc.DevInfo_PropertyChanged;

					devFunc.DevInfo_Change();

					// Added only when every step above succeeded.
					DevModels.Add(devFunc.devModel);
				}
				catch (Exception ex)
				{
					// 예외 처리
				}
			}
			// Appends to the same field on every call, whereas GetPLCModels starts a new
			// collection each time.
			return DevModels!;
		}

		/// <summary>
		/// Per-instrument state holder so the DEV handlers share one DevModel reference.
		/// </summary>
		private class Programs_DevFunc
		{
			public DevModel? devModel;

			public void DevInfo_PropertyChanged(object? s, PropertyChangedEventArgs e)
			{
				// Acts only when Change is set to true.
				if (e.PropertyName == "Change" && devModel!.Change)
				{
					DevInfo_Change();
				}
			}

			public void DevInfo_Change()
			{
				// Reads the three flags in the order INPUT, OUTPUT, INTERLOCK added in
				// GetDevModels.
				long[] values = new long[devModel!.ItemFlags!.Count!];

				values[0] = Get_ItemFlags_Value(devModel!.ItemFlags[0]);
				values[1] = Get_ItemFlags_Value(devModel!.ItemFlags[1]);
				values[2] = Get_ItemFlags_Value(devModel!.ItemFlags[2]);

				// Example: INPUT at 5, OUTPUT at 1, INTERLOCK at 0 gives "QPM1-PI16APT"; a
				// position with no letter shows "□".
				string a = values[0] switch
				{
					0 => "B",
					5 => "A",
					_ => "□",
				};
				string b = values[1] switch
				{
					0 => "0",
					1 => "P",
					2 => "C",
					_ => "□",
				};
				string c = values[2] switch
				{
					0 => "T",
					1 => "C",
					_ => "□",
				};
				devModel.ModelNumber = string.Format("QPM1-PI16{0}{1}{2}", a, b, c);
				// Registers are written only when a change was both requested and made through a
				// flag; both markers are then reset so the next change starts clean.
				if (devModel.Change && devModel.IsValueChange)
				{
					for (int i = 0; i < devModel.ItemFlags.Count; i++)
					{
						// Writes only differing values, each write raising Value change and
						// re-running ItemFlags_Change.
						if (devModel.ItemFlags[i].Item.Value != values[i])
						{
							devModel.ItemFlags[i].Item.Value = values[i];
						}
					}
					devModel.Change = false;
					devModel.IsValueChange = false;
				}
			}
		}

		// 동작에 따른 변경 값이 넘어오는 것을 적용시키도록 하는 함수
		private static void ItemFlags_Change(ItemFlag itemFlag)
		{
			// Value 2 sets only BitDetails[2] true; a value outside the list sets all positions
			// false.
			for (int i = 0; i < itemFlag.BitDetails.Count; i++)
			{
				if (i == (int)itemFlag.Item.Value)
				{
					itemFlag.BitDetails[i].Status = true;
				}
				else
				{
					itemFlag.BitDetails[i].Status = false;
				}
			}
		}

		// 변경시 동작하는 함수
		private static void Status_Change(ItemFlag itemFlag, BitDetail bitDetail)
		{
			// Radio behavior: every other position is turned off, compared with Equals against the
			// chosen one.
			foreach (BitDetail bit in itemFlag.BitDetails)
			{
				if (!bit.Equals(bitDetail))
				{
					bit.Status = false;
				}
			}
		}

		// 항목의 값을 레지스터 값으로 변경시켜주는 함수
		private static long Get_ItemFlags_Value(ItemFlag itemFlag)
		{
			// Returns the highest true index; with none true the result is 0, the same as position
			// 0 selected.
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

		/// <summary>
		/// Wrapper passed by ref to MakeDetail.
		/// </summary>
		struct VALUES
		{
			public long[] values;
		}

		/// <summary>
		/// When values[0] is 2, position 0 is forced on and all others are disabled; any other
		/// value re-enables positions 1 and up.
		/// </summary>
		private static void MakeDetail(ItemFlag itemFlag, ref VALUES values)
		{
			for (int i = 0; i < itemFlag.BitDetails.Count; i++)
			{
				// ItemFlags[0]이 OFF일 때
				if (i == 0)
				{
					if (values.values[0] == 2)
					{
						itemFlag.BitDetails[i].Status = true;
					}
				}
				else
				{
					if (values.values[0] == 2)
					{
						itemFlag.BitDetails[i].IsEnable = false;
					}
					else
					{
						itemFlag.BitDetails[i].IsEnable = true;
					}
				}
			}
		}
		#endregion

		#region PLC 모델 표시 관련 함수들
		public ObservableCollection<PLCModel> GetPLCModels()
		{
			// A new collection on every call, so earlier models and their handlers are no longer
			// in the returned set.
			PLCModels = new ObservableCollection<PLCModel>();
			for (int i = 0; i < MaxPLCModel; i++)
			{
				PLCModel PLCModel = new PLCModel();

				PLCModel.IsBranch = true;
				// Model 0 is the visible first model with system and file actions; models 1 to 15
				// start hidden with instrument, monitor, setting, register and read/write
				// sections.
				if (i == 0)
				{
					PLCModel.IsFirstModel = true;
					PLCModel.IsVisible = true;
					PLCModel.IsVisInstrument = false;
					PLCModel.IsVisSystem = true;
					PLCModel.IsVisMonitor = false;
					PLCModel.IsVisSetting = false;
					PLCModel.IsVisPlcRegistor = false;

					PLCModel.IsVisReadFile = true;
					PLCModel.IsVisWriteFile = true;
					PLCModel.IsVisRead = false;
					PLCModel.IsVisWrite = false;
				}
				else
				{
					PLCModel.IsFirstModel = false;
					PLCModel.IsVisible = false;
					PLCModel.IsVisInstrument = true;
					PLCModel.IsVisSystem = true;
					PLCModel.IsVisMonitor = true;
					PLCModel.IsVisSetting = true;
					PLCModel.IsVisPlcRegistor = true;

					PLCModel.IsVisReadFile = false;
					PLCModel.IsVisWriteFile = false;
					PLCModel.IsVisRead = true;
					PLCModel.IsVisWrite = true;
				}

				// Same communication defaults for all 16 models.
				PLCModel.DispAddrStart = 1000;
				PLCModel.DispRevWait = 250;
				PLCModel.DispSendWait = 5;
				PLCModel.DispModelNumber = 1;
				PLCModel.RemMonitorItemMax = 20;
				PLCModel.RemSettingItemMax = 20;

				// IsRequestConfig works as a one-shot trigger: it is reset before ShowConfig so
				// the next true value fires again.
				PLCModel.PropertyChanged += ((object? s, PropertyChangedEventArgs e) => {
					if (e.PropertyName == "IsRequestConfig")
					{
						if (PLCModel.IsRequestConfig)
						{
							PLCModel.IsRequestConfig = false;
							ShowConfig(PLCModel);
						}
					}
				});
				PLCModels.Add(PLCModel);
			}

			return PLCModels!;
		}

		/// <summary>
		/// The first model shows only the model-number field; the others show only the register
		/// start address. Null items are skipped.
		/// </summary>
		internal static void ShowConfig(PLCModel PLCModel)
		{
			if (PLCModel.IsFirstModel)
			{
				if (PLCModel.ItemRegAddrStart != null) PLCModel.ItemRegAddrStart.Visible = false;
				if (PLCModel.ItemRevWaitFromPLC != null) PLCModel.ItemRevWaitFromPLC.Visible = false;
				if (PLCModel.ItemSendWaitToPLC != null) PLCModel.ItemSendWaitToPLC.Visible = false;
				if (PLCModel.ItemModelNumber != null) PLCModel.ItemModelNumber.Visible = true;
			}
			else
			{
				if (PLCModel.ItemRegAddrStart != null) PLCModel.ItemRegAddrStart.Visible = true;
				if (PLCModel.ItemRevWaitFromPLC != null) PLCModel.ItemRevWaitFromPLC.Visible = false;
				if (PLCModel.ItemSendWaitToPLC != null) PLCModel.ItemSendWaitToPLC.Visible = false;
				if (PLCModel.ItemModelNumber != null) PLCModel.ItemModelNumber.Visible = false;
			}
		}
		#endregion

		#region
		/// <summary>
		/// Accepts every setting.
		/// </summary>
		public Ecst CheckSetting(ItemCommonInfo item)
		{
			return Ecst.OK;
		}

		/// <summary>
		/// Register 0000H gets 500 before a write times out; every other register gets 100.
		/// </summary>
		public short CheckWriteTimeOut(ItemCommonInfo item)
		{
			short timeOut = 0;
			if (item.Address == "0000H")
			{
				timeOut = 500;
			}
			else
			{
				timeOut = 100;
			}
			return timeOut;
		}

		// 기기 관련 다양한 정보를 출력
		public string GetBranchName(string id) // 구분값으로 표시할 문자열 반환
		{
			string name = $"BranchNumber_{id}";
			return Properties.Resources.ResourceManager.GetString(name)!;
		}

		/// <summary>
		/// Fixed Modbus RTU defaults; the lists feed choice boxes and the single values are the
		/// preselected entries.
		/// </summary>
		public COMSET GetComSet()
		{
			return new COMSET
			{
				ProtocolList = new ObservableCollection<string>() { "Modbus RTU" },
				Protocol = "Modbus RTU",
				SpeedList = new ObservableCollection<string>() { "9600", "19200", "38400", "57600" },
				Speed = "38400",
				DatabitList = new ObservableCollection<string>() { "8" },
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

		/// <summary>
		/// Without a license, upload, download, error history, log auto-start, port search,
		/// password update and mode change stay enabled; the rest are turned off.
		/// </summary>
		public DevAction GetDevActionSupport(bool license)
		{
			DevAction devActionSupport = new DevAction();
			if (license)
			{
				// 라이센스 설치시 기능 활성
				devActionSupport.Upload = true;
				devActionSupport.Download = true;
				devActionSupport.ComErrHistory = true;
				devActionSupport.FileUpload = true;
				devActionSupport.FileDownload = true;
				devActionSupport.CopyOnScreen = true;
				devActionSupport.LogAutoStart = true;
				devActionSupport.PortSearch = true;
				devActionSupport.PassUpdate = true;
				devActionSupport.Sif = true;
				devActionSupport.ModeChange = true;
				devActionSupport.DataClear = true;
				devActionSupport.ExportData = true;
				devActionSupport.FirmwareUpdate = true;
			}
			else
			{
				// 라이센스 미설치시 기능 비활성
				devActionSupport.Upload = true;
				devActionSupport.Download = true;
				devActionSupport.ComErrHistory = true;
				devActionSupport.FileUpload = false;
				devActionSupport.FileDownload = false;
				devActionSupport.CopyOnScreen = false;
				devActionSupport.LogAutoStart = true;
				devActionSupport.PortSearch = true;
				devActionSupport.PassUpdate = true;
				devActionSupport.Sif = false;
				devActionSupport.ModeChange = true;
				devActionSupport.DataClear = false;
				devActionSupport.ExportData = false;
				devActionSupport.FirmwareUpdate = false;
			}
			return devActionSupport;
		}

		/// <summary>
		/// Looks up "GroupNumber_" plus the id; a missing key returns null.
		/// </summary>
		public string GetGroupName(string id) // 그룹 값으로 표시할 문자열 반환
		{
			string name = $"GroupNumber_{id}";
			return Properties.Resources.ResourceManager.GetString(name)!;
		}

		/// <summary>
		/// Searches only ALLitems, so SIF addresses and unknown addresses give null.
		/// </summary>
		public ItemCommonInfo GetItemCommonInfo(string address, int eqNo)
		{
			if (ALLitems != null)
			{
				return ALLitems.Find(x => x.Instrument == eqNo && x.Address == address);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the live list, so callers changing it change this object's table.
		/// </summary>
		public List<ItemCommonInfo> GetItemCommonInfos()
		{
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

		/// <summary>
		/// Each tuple is a start address, a register count and a third value; RequestUpdate uses
		/// only the first two.
		/// </summary>
		public List<(string, ushort, short)> GetMonitorItems()
		{
			return new List<(string, ushort, short)>
			{
				("03E8H", 35, 100),
				("04A4H", 2, 100),
			};
		}

		/// <summary>
		/// Offsets 0 to 30 in steps of 2 give 16 addresses, from 1000 ("03E8H") to 1030 ("0406H"),
		/// flagged true; the three registers after them are flagged false.
		/// </summary>
		public List<List<(ItemCommonInfo, bool)>> GetGraphItems()
		{
			List<List<(ItemCommonInfo, bool)>> graphItems = new List<List<(ItemCommonInfo, bool)>>();
			for (int i = 0; i <= MaxInstrument; i++)
			{
				List<(ItemCommonInfo, bool)> items = new List<(ItemCommonInfo, bool)>();
				for (int offset = 0; offset < 31; offset += 2)
				{
					string address = $"{1000 + offset:X4}H";
					items.Add((GetItemCommonInfo(address, i), true));
				}
				items.Add((GetItemCommonInfo("0408H", i), false));
				items.Add((GetItemCommonInfo("0409H", i), false));
				items.Add((GetItemCommonInfo("040AH", i), false));
				graphItems.Add(items);
			}
			return graphItems;
		}

		/// <summary>
		/// Blocks read and written together, in the same tuple shape as GetMonitorItems.
		/// </summary>
		public List<(string, ushort, short)> GetRWItems()
		{
			return new List<(string, ushort, short)>
			{
				("0000H", 4, 100),
				("012CH",48,100),
				("0190H",64,200),
				("01F4H",24,100),
				("04B8H",8,100),
			};
		}

		/// <summary>
		/// One clear action: writes 0x3655 to 0000H with a 500 timeout value, then refreshes the
		/// listed blocks.
		/// </summary>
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
						("012CH",48,100),
						("0190H",64,200),
						("01F4H",24,100),
						("04A4H",28,100),
					}
				},
			};
		}

		public string GetModelName()
		{
			return Model;
		}

		/// <summary>
		/// Expands each block into consecutive addresses and preprocesses the items found;
		/// ("0000H", 4) covers 0000H to 0003H.
		/// </summary>
		public void RequestUpdate(List<(string, ushort, short)> BlockItems, ushort EqNo)
		{
			List<ItemCommonInfo> RWItems = new List<ItemCommonInfo>();
			foreach (var blockItem in BlockItems)
			{
				int address = Convert.ToInt32(blockItem.Item1.Substring(0, 4), 16);
				for (int i = 0; i < blockItem.Item2; i++)
				{
					try
					{
						int next_address = address + i;
						string findAddr = $"{next_address:X4}H";
						ItemCommonInfo item = GetItemCommonInfo(findAddr, EqNo)!;
						if (item != null)
						{
							RWItems.Add(item);
							// A type 7 item takes the next address too, so that address is
							// skipped; addresses without an item are passed over.
							if (item.ValueType == 7)
							{
								i += 1;
							}
						}
					}
					catch (Exception ex)
					{
						// 예외 처리
					}

				}
			}
			MakeAllInfo(RWItems);
		}

		/// <summary>
		/// Always returns an empty list, so no item asks for extra blocks to be refreshed.
		/// </summary>
		public List<(string, ushort, short)> RequestUpdateItems(ItemCommonInfo item)
		{
			List<(string, ushort, short)> items = new List<(string, ushort, short)>();
			return items;
		}

		/// <summary>
		/// Builds at most one firmware entry, and only when the embedded hex resource exists.
		/// </summary>
		public ObservableCollection<Firmware> GetFirmwares()
		{
			// 존재할 경우
			ObservableCollection<Firmware> firmwares = new ObservableCollection<Firmware>();
			using (Stream HexStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Firmware_Path))
			{
				if (HexStream != null)
				{
					using (StreamReader HexSr = new StreamReader(HexStream))
					{
						Firmware firmware = new Firmware();
						firmware.Name = Product_Name;
						firmware.VersionAddr = "04BDH";
						firmware.VersionOld = string.Empty;
						firmware.VersionNew = "V0.02";
						firmware.HexStartAddr = 0;
						// HexStartAddr stays 0 until a parsed record has this offset; it then
						// holds that record's line index.
						firmware.HexHexDataOffset = 0x2080;
						firmware.PrsCheck = 0x0827;
						firmware.BootMode = 0x3470;
						firmware.Protocol = "Talvilio";
						firmware.Speed = "38400";
						firmware.Databit = "8";
						firmware.Parity = "Even";
						firmware.Stopbit = 0;
						firmware.Hex = new HexFileParser();
						firmware.Hex.clearParseInfo();
						firmware.Note = Properties.Resources.Firmware_Note;
						firmware.RequestSetAddrs = new List<(string addr, short value)>();
						int lineNo = 0;
						string strLine;
						while (true)
						{
							strLine = HexSr.ReadLine();
							if (strLine == null)
								break;
							firmware.Hex.parseLine(lineNo, strLine);
							if (firmware.HexStartAddr == 0)
							{
								try
								{
									// The first record whose offset equals HexHexDataOffset sets
									// the start line; later matches are ignored.
									if (firmware.Hex.HexData[lineNo].Offset == firmware.HexHexDataOffset)
									{
										firmware.HexStartAddr = lineNo;
									}
								}
								catch
								{
									// When HexData has no entry at this index, the counter is
									// stepped back so the next line reuses the index.
									lineNo--;
								}
							}
							// Stops at the first parse error; lines already parsed are kept and
							// the firmware is still added.
							if (firmware.Hex.ParseErrorInfo.Count > 0)
							{
								break;
							}
							lineNo++;
						}

						firmwares.Add(firmware);
					}
				}
			}
			// Stores the new collection in the field and returns it.
			return Firmwares = firmwares;
		}
		#endregion
	}
}

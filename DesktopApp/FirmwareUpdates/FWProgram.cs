/*
 * Runs a firmware update of one instrument over the device's serial link. WriteStart performs a
 * fixed chain of reads and writes, and WriteEnd closes the port and reports the result. A normal
 * run first writes the RequestSetAddrs values, checks the PRS word and writes BootMode to address
 * 0000; a rewrite starts at the boot-mode stage. That stage rechecks PRS, clears flash, sends the
 * hex records in blocks while summing their bytes, writes the 16-bit sum and a completion word,
 * clears supplementary data and reads the version. The first failing step sets ErrorWriteStepNo
 * and ends the chain, and WriteEnd branches on that field.
 */
using DesktopApp.Models;
using TalvilioDBase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DesktopApp.FirmwareUpdates
{
	/// <summary>
	/// Only the constructor resets ErrorWriteStepNo, so an instance serves one run: construct it,
	/// call WriteStart, then call WriteEnd, which reads the error WriteStart left behind.
	/// </summary>
	public class FWProgram
	{
		#region プロパティ定義
		/// <summary>
		/// 入出力情報
		/// </summary>
		Device Device;

		/// <summary>
		/// 書込みエラーステップ番号
		/// </summary>
		FWCommon.WriteErrorStep ErrorWriteStepNo;

		/// <summary>
		/// サム
		/// </summary>
		int CheckSum;
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="device">入出力情報</param>
		public FWProgram(Device device)
		{
			this.Device = device;

			// Marks the firmware as being in the writing stage; WriteEnd later replaces this with
			// WriteFinished or UpdateError.
			Device.Firmware.WriteStep = (ushort)FirmwareUpdates.FWStsStep.WRITE_STEP;
			ErrorWriteStepNo = FWCommon.WriteErrorStep._NoError;
			CheckSum = 0;

			#region プログレスバー初期設定
			Device.ProgressBarValue = 0;
			Device.ProgressBarMin = 0;
			// The 110 equals the fixed progress of a full run. The port, request-value, PRS and
			// reset steps give 40, or 10 plus the 30 added at once on a rewrite. The seven later
			// steps give 10 each. Flash_Write adds one per record, so 500 records from
			// HexStartAddr 0 give a maximum of 610.
			Device.ProgressBarMax = Device.Firmware.Hex.HexData.Count - Device.Firmware.HexStartAddr + 110;
			#endregion
		}

		/// <summary>
		/// 情報書き込みスタート
		/// </summary>
		public void WriteStart()
		{
			//接続確認
			AddStsContent(FWCommon.StsContent[0], 1);
			// If the port can't be opened, no other step runs; WriteEnd still closes the port.
			if (!PortOpen())
			{
				ErrorWriteStepNo = FWCommon.WriteErrorStep._PortOpenStepError;
				MakeSts(3);
				return;
			}
			// MakeSts(2) marks the row just added by AddStsContent as done, and MakeSts(3) marks
			// it as failed; every row starts with status 1.
			MakeSts(2);
			Device.ProgressBarValue += 10;

			// 通常書込み
			if (!Device.Firmware.IsReWrite && ErrorWriteStepNo == FWCommon.WriteErrorStep._NoError)
			{
				// Loads the normal communication settings before the first device access; the
				// boot-mode settings are applied later by BootModeSetCom.
				Device.ComCheck.LoadComSet();
				// With no request addresses the switch-off step is skipped, but its 10 progress
				// points are still added below so the total stays at 110.
				if (Device.Firmware.RequestSetAddrs.Count > 0)
				{
					//請求書切書換OFF
					AddStsContent(FWCommon.StsContent[1], 1);
					if (SeigouOff() != FWCommon.Err.NoError)
					{
						ErrorWriteStepNo = FWCommon.WriteErrorStep._SeiGyoKinsiError;
						Device.ComCheck.SKCom.PortClose();
						Device.ComCheck.ComPortOpen = false;
						MakeSts(3); //異常
						return;
					}
					MakeSts(2);
				}
				Device.ProgressBarValue += 10;
				Device.ComCheck.ComPortOpen = false;

				// PRSステータス確認
				AddStsContent(FWCommon.StsContent[2], 1);
				// The PRS word must equal Firmware.PrsCheck before the reset; the same check is
				// repeated once the boot-mode settings are in place.
				if (PRSCheck() != FWCommon.Err.NoError)
				{
					ErrorWriteStepNo = FWCommon.WriteErrorStep._PRSReadStepError;
					Device.ComCheck.SKCom.PortClose();
					Device.ComCheck.ComPortOpen = false;
					MakeSts(3);
					return;
				}
				MakeSts(2);
				Device.ProgressBarValue += 10;

				//リセット->ブートモードへ移行
				AddStsContent(FWCommon.StsContent[3], 1);
				if (Reset() != FWCommon.Err.NoError)
				{
					ErrorWriteStepNo = FWCommon.WriteErrorStep._GoToBootModeStepError;
					Device.ComCheck.SKCom.PortClose();
					Device.ComCheck.ComPortOpen = false;
					MakeSts(3);
					return;
				}
				MakeSts(2);
				Device.ProgressBarValue += 10;

				//必ずブートモードを開始する
				Thread.Sleep(1_000);
			}
			else
			{
				// A rewrite skips the three normal-mode steps and adds their 30 progress points at
				// once, keeping the total at 110.
				Device.ProgressBarValue += 30;
			}

			// PRSステータス確認
			AddStsContent(FWCommon.StsContent[4], 1);
			// Switches the link to the boot-mode settings taken from Firmware; the steps that
			// follow use them until SubDataClear reloads the normal settings.
			Device.ComCheck.BootModeSetCom(Device.Firmware);
			if (PRSCheck() != FWCommon.Err.NoError)
			{
				ErrorWriteStepNo = FWCommon.WriteErrorStep._PRSReadStepError;
				Device.ComCheck.SKCom.PortClose();
				Device.ComCheck.ComPortOpen = false;
				MakeSts(3);
				return;
			}
			MakeSts(2);
			Device.ProgressBarValue += 10;

			//プログラムエリアクリア
			AddStsContent(FWCommon.StsContent[5], 1);
			if (Flash_Clr() != FWCommon.Err.NoError)
			{
				ErrorWriteStepNo = FWCommon.WriteErrorStep._FlashResetDisableError;
				Device.ComCheck.SKCom.PortClose();
				Device.ComCheck.ComPortOpen = false;
				MakeSts(3);
				return;
			}
			MakeSts(2);
			Device.ProgressBarValue += 10;

			//指定アドレスに書込み
			AddStsContent(FWCommon.StsContent[6], 1);
			// Flash_Write also fills CheckSum, which Flash_Sum sends next, so these two steps must
			// stay in this order.
			if (Flash_Write() != FWCommon.Err.NoError)
			{
				ErrorWriteStepNo = FWCommon.WriteErrorStep._WriteDataStepError;
				Device.ComCheck.SKCom.PortClose();
				Device.ComCheck.ComPortOpen = false;
				MakeSts(3);
				return;
			}
			MakeSts(2);
			Device.ProgressBarValue += 10;

			//サム値書込み
			AddStsContent(FWCommon.StsContent[7], 1);
			// From here on a failure returns without closing the port here; WriteEnd closes it in
			// every case.
			if (Flash_Sum() != FWCommon.Err.NoError)
			{
				ErrorWriteStepNo = FWCommon.WriteErrorStep._WriteEndCheckSumStepError;
				MakeSts(3);
				return;
			}
			MakeSts(2);
			Device.ProgressBarValue += 10;

			//書き込み完了レジスタの書き込み
			AddStsContent(FWCommon.StsContent[8], 1);
			if (Update_Complete() != FWCommon.Err.NoError)
			{
				ErrorWriteStepNo = FWCommon.WriteErrorStep._ProductResetError;
				MakeSts(3);
				return;
			}
			MakeSts(2);
			Device.ProgressBarValue += 10;

			//補足データクリア
			AddStsContent(FWCommon.StsContent[9], 1);
			if (SubDataClear() != FWCommon.Err.NoError)
			{
				ErrorWriteStepNo = FWCommon.WriteErrorStep._DataClearError;
				MakeSts(3);
				return;
			}
			MakeSts(2);
			Device.ProgressBarValue += 10;

			//版数確認
			AddStsContent(FWCommon.StsContent[10], 1);
			if (CheckVersionUp() != FWCommon.Err.NoError)
			{
				ErrorWriteStepNo = FWCommon.WriteErrorStep._VersionUpError;
				MakeSts(3);
				return;
			}
			MakeSts(2);
			Device.ProgressBarValue += 10;
		}

		/// <summary>
		/// 情報書き込み終了
		/// </summary>
		public void WriteEnd()
		{
			//ポートクローズ
			Device.ComCheck.SKCom.PortClose();
			Device.ComCheck.ComPortOpen = false;

			//書込みフラグOFF
			Device.Firmware.IsWrite = false;

			//書込みOK時
			string caption;
			// Any of the four boot-stage errors leaves IsBootMode set; every other error shows the
			// text of the instrument's DevFlag entry instead.
			if (ErrorWriteStepNo == FWCommon.WriteErrorStep._NoError)
			{
				Device.Firmware.WriteStep = (ushort)FirmwareUpdates.FWStsStep.WriteFinished;
				caption = Properties.Resources.Software_Title;
				System.Windows.MessageBox.Show(FWCommon.StsContent[11], caption, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
			}
			else if (ErrorWriteStepNo == FWCommon.WriteErrorStep._GoToBootModeStepError
				|| ErrorWriteStepNo == FWCommon.WriteErrorStep._FlashResetDisableError
				|| ErrorWriteStepNo == FWCommon.WriteErrorStep._WriteDataStepError
				|| ErrorWriteStepNo == FWCommon.WriteErrorStep._WriteEndCheckSumStepError)
			{
				Device.Firmware.WriteStep = (ushort)FirmwareUpdates.FWStsStep.UpdateError;
				Device.Firmware.IsBootMode = true;
			}
			else
			{
				Device.Firmware.WriteStep = (ushort)FirmwareUpdates.FWStsStep.UpdateError;
				// DevFlags is indexed by the instrument number, so an entry must exist for it.
				DevFlag dFlag = Device.DevFlags[Device.Firmware.Instrument];
				Device.ShowErrorMsg(true, true, true, false, new List<string> { dFlag.Content });
			}
		}

		/// <summary>
		/// 書込みステータス追加
		/// </summary>
		/// <param name="content">表示内容</param>
		/// <param name="status">ステータス</param>
		void AddStsContent(string content, ushort status = 0)
		{
			// BeginInvoke queues the add on the UI dispatcher and returns at once; MakeSts queues
			// the same way, so each mark runs after the add queued before it.
			System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
			{
				Device.Firmware.WriteStatus.Add(new FWWriteSts { Content = content, Status = status });
			});
		}

		/// <summary>
		/// 最新の書込みステータス更新
		/// </summary>
		/// <param name="status">ステータス</param>
		void MakeSts(ushort status)
		{
			System.Windows.Application.Current.Dispatcher.BeginInvoke(() =>
			{
				// Last() throws on an empty list, so MakeSts must follow an AddStsContent; the
				// null check only covers a null row.
				var obj = Device.Firmware.WriteStatus.Last();
				if (obj != null)
				{
					obj.Status = status;
				}
			});
		}

		#region 各コンパネ制御
		/// <summary>
		/// リセットコードでのリセット指示
		/// </summary>
		/// <returns>エラーコード</returns>
		FWCommon.Err Reset()
		{
			string eqAddr = Device.ComCheck.GetEqAddr(Device.Firmware.Instrument);

			//四則演算指定ワード
			string subCode = "0000";

			//リセット命令
			string resetPoint = string.Format("{0:X4}", Device.Firmware.BootMode);

			//ワード長指定
			string wordLen = string.Format("{0:x4}", 1);

			//使用レジスタ指定
			string useReg = string.Format("{0:x2}", 2);	//0010

			try
			{
				// Writes one word, BootMode as four upper-case hex digits (0x1A2B becomes "1A2B"),
				// to address 0000. Only an exception counts as failure, because the reply is not
				// checked.
				Device.ComCheck.WriteDT(eqAddr, subCode, resetPoint, wordLen, useReg, 1, 100);
			}
			catch
			{
				return FWCommon.Err.No_Response;
			}
			return FWCommon.Err.NoError;
		}

		/// <summary>
		/// PRSステータスチェック
		/// </summary>
		/// <returns>エラーコード</returns>
		FWCommon.Err PRSCheck()
		{
			string toNumber;
			string eqAddr = Device.ComCheck.GetEqAddr(Device.Firmware.Instrument);
			string res = string.Empty;

			try
			{
				// A null reply means no answer; otherwise the value GetNData returns after the
				// read is parsed below.
				res = Device.ComCheck.ReadDT(eqAddr, "0000", 1, 100);
				if (res == null)
				{
					return FWCommon.Err.No_Response;
				}

				toNumber = Device.ComCheck.SKCom.GetNData();
			}
			catch
			{
				return FWCommon.Err.No_Response;
			}
			// The reply is parsed as hex; "00A5" gives 165, which must equal PrsCheck, and any
			// other value returns PRS_No_Disable.
			int d = TalvilioDBase.Helpers.API.ConvHexToInt(toNumber);
			if (d != Device.Firmware.PrsCheck)
			{
				return FWCommon.Err.PRS_No_Disable;
			}
			else
			{
				return FWCommon.Err.NoError;
			}
		}

		/// <summary>
		/// 請求書切換スイッチOFF
		/// </summary>
		/// <returns>エラーコード</returns>
		FWCommon.Err SeigouOff()
		{
			int i;
			ushort instrument = Device.Firmware.Instrument;
			string eqAddr = Device.ComCheck.GetEqAddr(instrument);
			string res = string.Empty;

			// Writes each (address, value) pair in order and stops at the first one whose reply
			// ComErrMk rejects, leaving any later pairs unwritten.
			foreach (var item in Device.Firmware.RequestSetAddrs)
			{
				string resDt = string.Empty;
				string writeData = TalvilioDBase.Helpers.API.ConvShortToHex(item.Item2);
				// Only the first four characters of Item1 are used as the address, so Item1 must
				// have at least four.
				string subCode = item.Item1.Substring(0, 4);

				i = Convert.ToInt32(subCode, 16);

				subCode = subCode.ToUpper();
				string wordLen = string.Format("{0:x4}", 1);

				string useReg = string.Format("{0:x2}", 2);	//0010

				try
				{
					writeData = writeData.ToUpper();
					resDt = Device.ComCheck.WriteDT(eqAddr, subCode, writeData, wordLen, useReg, 1, 100);
				}
				catch (Exception e)
				{
					// A thrown write leaves resDt empty, and the reply check below decides the
					// result from that empty reply.
					res = e.Message;
				}

				if (Device.ComCheck.ComErrMk(instrument, resDt) != TalvilioDBase.Ecst.ComNoError)
				{
					return FWCommon.Err.No_Response;
				}
			}
			return FWCommon.Err.NoError;
		}

		/// <summary>
		/// フラッシュメモリクリア
		/// </summary>
		/// <returns>エラーコード</returns>
		FWCommon.Err Flash_Clr()
		{
			string eqAddr = Device.ComCheck.GetEqAddr(Device.Firmware.Instrument);
			string subCode = string.Empty;
			string toNumber = string.Format("{0:X4}", 0);
			string setNumber = string.Format("{0:x4}", 1);
			string useReg = string.Format("{0:x2}", 2);
			string readDt = string.Empty;
			string res = string.Empty;
			Ecst comRes;

			try
			{
				subCode = "0002";
				// Writes 0000 to address 0002; any ComErrMk result above ComNoError counts as a
				// failed clear.
				readDt = Device.ComCheck.WriteDT(eqAddr, subCode, toNumber, setNumber, useReg, 1, 3_000);
				comRes = Device.ComCheck.ComErrMk(Device.Firmware.Instrument, readDt);
				if (comRes > TalvilioDBase.Ecst.ComNoError)
				{
					return FWCommon.Err.Reset_Disable;
				}

				//フラッシュリセットステータスの確認
				subCode = "0001";
				// Reads back address 0001; the clear counts as done only when the returned data is
				// exactly "0001".
				res = Device.ComCheck.ReadDT(eqAddr, subCode, setNumber, 2, 3_000);
				comRes = Device.ComCheck.ComErrMk(Device.Firmware.Instrument, res);
				if (comRes == TalvilioDBase.Ecst.ComNoError)
				{
					if (Device.ComCheck.SKCom.GetNData() != "0001")
					{
						return FWCommon.Err.Reset_Disable;
					}
				}
				else
				{
					return FWCommon.Err.Reset_Disable;
				}
			}
			catch
			{
				return FWCommon.Err.No_Response;
			}
			return FWCommon.Err.NoError;
		}

		/// <summary>
		/// HEXデータ書込み
		/// </summary>
		/// <returns>エラーコード</returns>
		FWCommon.Err Flash_Write()
		{
			string writeData = string.Empty;
			string readData;
			string hexData;
			bool afterOffsetFlag = false;

			int idx;
			int i;
			int j;
			int startIdx_next = 0;
			int startIdx_prev = Device.Firmware.HexStartAddr;
			int adjOffset;

			string toNumber = string.Empty;
			string res = string.Empty;
			string eqAddr = Device.ComCheck.GetEqAddr(Device.Firmware.Instrument);
			string subCode = Device.ComCheck.Protocol.SubCode;//通信プロトコル決定
			string writeCode = Device.ComCheck.Protocol.BlkWriteCode;	//通信プロトコル決定
			try
			{
				// Reset here so that the sum covers exactly the bytes sent in this pass.
				CheckSum = 0;
				// Each pass sends one block of up to eight consecutive records and then advances
				// idx by the number of records it used, so every record from HexStartAddr on is
				// sent exactly once.
				for (idx = Device.Firmware.HexStartAddr; idx < Device.Firmware.Hex.HexData.Count;)
				{
					writeData = string.Empty;
					for (i = 0; i < 8; i++)
					{
						//アドレスは上位1byte
						hexData = Device.Firmware.Hex.HexData[idx + i].Data.Substring(0, 2);
						// Each byte is added at its plain value; the total is cut to 16 bits only
						// in Flash_Sum.
						CheckSum += Convert.ToInt32(hexData, 16);

						readData = hexData;
						// A record contributes at most 16 bytes (32 hex characters). A shorter
						// Data string ends this loop early, and a last group of fewer than four
						// bytes is still reversed: 11 22 becomes "2211".
						for (j = 2; j < 32; j += 2)
						{
							if (Device.Firmware.Hex.HexData[idx + i].Data.Length <= j)
							{
								break;
							}
							hexData = Device.Firmware.Hex.HexData[idx + i].Data.Substring(j, 2);
							CheckSum += Convert.ToInt32(hexData, 16);

							// Within each record, every 4 bytes are emitted in reverse order:
							// bytes are prepended to readData and the group is flushed into writeData
							// at j = 8, 16, 24 and after the loop. Bytes 11 22 33 44 become
							// "44332211".
							if (j % 8 == 0)
							{
								//リバースにするため
								writeData += readData;
								readData = hexData;
							}
							else
							{
								readData = readData.Insert(0, hexData);
							}
						}
						writeData += readData;
						startIdx_next++;
						// Ends the block at the end of the data.
						if (idx + i + 1 >= Device.Firmware.Hex.HexData.Count)
						{
							break;
						}
						// Ends the block where the next record does not follow within 16 bytes, so
						// each block covers one contiguous run: offsets 0x100 and 0x110 share a
						// block, while 0x100 and 0x120 do not.
						if (Device.Firmware.Hex.HexData[idx + i].Offset + 16 < Device.Firmware.Hex.HexData[idx + i + 1].Offset)
						{
							break;
						}
					}

					// This case arises only when HexStartAddr is 0; there is no previous block, so
					// the flag is cleared.
					if (idx == 0)
					{
						afterOffsetFlag = false;
					}
					// The wrap is found against the first record of the previous block, whatever
					// its length; the first block is compared with itself.
					else if (Device.Firmware.Hex.HexData[idx].Offset < Device.Firmware.Hex.HexData[startIdx_prev].Offset)
					{
						afterOffsetFlag = true;
					}
					// Once a wrap has been seen, the flag stays set for every later block, which
					// moves them all up by 0x1000.
					if (afterOffsetFlag)
					{
						// Addresses are sent in 16-byte units. After a wrap, offset 0x0040 gives
						// 0x0004 + 0x1000 = 0x1004, sent as "1004"; without a wrap, 0x1230 is sent
						// as "0123".
						adjOffset = Device.Firmware.Hex.HexData[idx].Offset / 16 + 0x1000;
					}
					else
					{
						adjOffset = Device.Firmware.Hex.HexData[idx].Offset / 16;
					}
					toNumber = adjOffset.ToString("X4");

					// Sends the block with the current protocol's block-write code: the block
					// address goes in toNumber and the reordered bytes in writeData.
					res = Device.ComCheck.SKCom.RWcomm(eqAddr, subCode, writeCode, toNumber, writeData, 1);
					if (res == null)
					{
						return FWCommon.Err.No_Response;
					}

					if (Device.ComCheck.ComErrMk(Device.Firmware.Instrument, res) > TalvilioDBase.Ecst.ComNoError)
					{
						return FWCommon.Err.Reset_Disable;
					}
					// Progress grows by one per record, matching the record count the constructor
					// added to the maximum.
					Device.ProgressBarValue += startIdx_next;
					// Remembers this block's first record for the wrap test on the next block.
					startIdx_prev = idx;
					idx += startIdx_next;
					startIdx_next = 0;
				}
			}
			catch
			{
				return FWCommon.Err.No_Response;
			}
			return FWCommon.Err.NoError;
		}

		/// <summary>
		/// サム値書き込み
		/// </summary>
		/// <returns>エラーコード</returns>
		FWCommon.Err Flash_Sum()
		{
			// Keeps the low 16 bits: a byte total of 0x12345 becomes 0x2345, which is written as
			// "2345".
			CheckSum &= 0xFFFF;

			try
			{
				string readDt;
				string eqAddr = Device.ComCheck.GetEqAddr(Device.Firmware.Instrument);
				string subCode = Device.ComCheck.Protocol.SubCode;
				string subSpec = Device.ComCheck.Protocol.ReadCode;

				// The status word at 0001 must read "0002" before the sum is written and "0004"
				// after it; any other value stops the update.
				readDt = Device.ComCheck.SKCom.RWcomm(eqAddr, subCode, subSpec, "0001", "", 1);
				if (Device.ComCheck.SKCom.GetNData() != "0002")
				{
					return FWCommon.Err.Flash_Write_Disable;
				}

				//サム値の書き込み
				subSpec = Device.ComCheck.Protocol.WriteCode;
				// Writes the sum to address 0010 as four upper-case hex digits.
				readDt = Device.ComCheck.SKCom.RWcomm(eqAddr, subCode, subSpec, "0010", CheckSum.ToString("X4"), 1);
				if (Device.ComCheck.ComErrMk(Device.Firmware.Instrument, readDt) > Ecst.ComNoError)
				{
					return FWCommon.Err.Checksum_Write_Disable;
				}

				//書込み完了
				subSpec = Device.ComCheck.Protocol.ReadCode;
				readDt = Device.ComCheck.SKCom.RWcomm(eqAddr, subCode, subSpec, "0001", "", 1);
				if (Device.ComCheck.SKCom.GetNData() != "0004")
				{
					return FWCommon.Err.Checksum_Write_Disable;
				}
			}
			catch
			{
				return FWCommon.Err.No_Response;
			}
			return FWCommon.Err.NoError;
		}

		/// <summary>
		/// 書き込み終了
		/// </summary>
		/// <returns>エラーコード</returns>
		FWCommon.Err Update_Complete()
		{
			try
			{
				string readDt;
				string eqAddr = Device.ComCheck.GetEqAddr(Device.Firmware.Instrument);
				string subCode = Device.ComCheck.Protocol.SubCode;
				string writeCode = Device.ComCheck.Protocol.WriteCode;

				// Writes the fixed word 4510 to address 0000; only a ComErrMk rejection or an
				// exception fails this step.
				readDt = Device.ComCheck.SKCom.RWcomm(eqAddr, subCode, writeCode, "0000", "4510", 1);
				if (Device.ComCheck.ComErrMk(Device.Firmware.Instrument, readDt) > Ecst.ComNoError)
				{
					return FWCommon.Err.Reset_Disable;
				}
			}
			catch
			{
				return FWCommon.Err.No_Response;
			}
			return FWCommon.Err.NoError;
		}

		/// <summary>
		/// 補足データクリア
		/// </summary>
		/// <returns>エラーコード</returns>
		FWCommon.Err SubDataClear()
		{
			try
			{
				string eqAddr;
				ushort instrument = Device.Firmware.Instrument;
				// Right applied to a four-character string keeps the whole string, so the word
				// written is 3695.
				string writeData = TalvilioDBase.Helpers.API.Right("3695", 4);
				// Reloads the normal settings in place of the boot-mode ones and clears the open
				// flag, before this write and the version read that follows.
				Device.ComCheck.LoadComSet();
				Device.ComCheck.ComPortOpen = false;

				eqAddr = Device.ComCheck.GetEqAddr(instrument);
				eqAddr = eqAddr.ToUpper();
				string resDt = string.Empty;
				string subCode = "0000";
				string wordLen = string.Format("{0:x4}", 1);
				string useReg = string.Format("{0:x2}", 2);
				// Writes 3695 to address 0000, passing 3 and 3_000 where the reset step passes 1
				// and 100.
				resDt = Device.ComCheck.WriteDT(eqAddr, subCode, writeData, wordLen, useReg, 3, 3_000);
				if (Device.ComCheck.ComErrMk(instrument, resDt) == Ecst.ComNoError)
				{
					return FWCommon.Err.NoError;
				}
				else
				{
					return FWCommon.Err.No_Response;
				}
			}
			catch (Exception)
			{
				return FWCommon.Err.No_Response;
			}
		}

		/// <summary>
		/// 版数確認
		/// </summary>
		/// <returns>エラーコード</returns>
		FWCommon.Err CheckVersionUp()
		{
			string eqAddr = Device.ComCheck.GetEqAddr(Device.Firmware.Instrument);
			string res = string.Empty;
			// The first four characters of VersionAddr give the address to read, so VersionAddr
			// must have at least four.
			string addr = Device.Firmware.VersionAddr.Substring(0, 4);
			int i = Convert.ToInt32(addr, 16);
			string wordLen = string.Format("{0:x4}", 1);

			try
			{
				addr = addr.ToUpper();
				res = Device.ComCheck.ReadDT(eqAddr, addr, wordLen, 1, 100);
			}
			catch (Exception e)
			{
				// The exception is swallowed, leaving res empty, and the ComErrMk check below then
				// decides the result.
				string msg = e.Message;
			}
			if (Device.ComCheck.ComErrMk(Device.Firmware.Instrument, res) == Ecst.ComNoError)
			{
				// The word is parsed as hex and narrowed to short before formatting; VersionOld
				// gets "V" plus that text, or is cleared when the read fails.
				short version = (short)TalvilioDBase.Helpers.API.ConvHexToInt(Device.ComCheck.SKCom.GetNData(null, 1));
				Device.Firmware.VersionOld = "V" + MakeVersion(version);
				return FWCommon.Err.NoError;
			}
			else
			{
				Device.Firmware.VersionOld = string.Empty;
				return FWCommon.Err.No_Response;
			}
		}

		/// <summary>
		/// バージョンを作る
		/// </summary>
		/// <param name="value">バージョン値</param>
		/// <returns>バージョン文字列</returns>
		string MakeVersion(long value)
		{
			// The minor part is always the last two hex digits as a two-digit decimal: 0x05 gives
			// "05" and 0x12 gives "18".
			string wk = TalvilioDBase.Helpers.API.LongToHex(value, 4);
			// When the tested character is 0, the major part is one character of wk; otherwise it
			// is a two-character slice converted from hex to decimal.
			if (TalvilioDBase.Helpers.API.Mid(wk, 1, 1) == "0")
			{
				wk = TalvilioDBase.Helpers.API.Mid(wk, 2, 1) + "."
					+ TalvilioDBase.Helpers.API.Right("00" + TalvilioDBase.Helpers.API.ConvHexToInt(TalvilioDBase.Helpers.API.Right(wk, 2)).ToString(), 2);
			}
			else
			{
				wk = TalvilioDBase.Helpers.API.ConvHexToInt(TalvilioDBase.Helpers.API.Mid(wk, 1, 2)).ToString() + "."
					+ TalvilioDBase.Helpers.API.Right("00" + TalvilioDBase.Helpers.API.ConvHexToInt(TalvilioDBase.Helpers.API.Right(wk, 2)).ToString(), 2);
			}
			return wk;
		}

		/// <summary>
		/// ポートオープン
		/// </summary>
		/// <returns>オープン結果</returns>
		bool PortOpen()
		{
			// ComPortOpen is the shared open flag; when it is already set, the port is taken as
			// open and left as it is.
			if (!Device.ComCheck.ComPortOpen)
			{
				// Closing first means the open always starts from a closed port, even if the flag
				// was cleared while the port stayed open.
				Device.ComCheck.SKCom.PortClose();
				bool open = Device.ComCheck.SKCom.PortOpen();
				if (open)
				{
					//通信ポート開通
					Device.ComCheck.ComPortOpen = true;
					return open;
				}
				else
				{
					Device.ComCheck.ComPortOpen = false;
					return open;
				}
			}
			else
			{
				return true;
			}
		}

		#endregion
	}
}

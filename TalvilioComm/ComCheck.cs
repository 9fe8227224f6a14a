using System.IO.Ports;
using TalvilioDBase;
using TalvilioDBase.Helpers;

namespace TalvilioComm
{
	/// <summary>
	/// The communication of one model: its port settings, register tables and block lists, and the
	/// reads and writes made through SKCom. The unit's model code (PRS) is in register 0000.
	/// </summary>
	public class ComCheck
	{
		public enum ResultCode : short
		{
			RESULT_CODE_ERROR_RECIVE = 1,
			RESULT_CODE_NORMAL = 2,
			RESULT_CODE_ERROR_SEND = 3,
		}

		readonly int devicePRS;

		public ComCheck(ushort maxEqCount, int devicePRS)
		{
			this.devicePRS = devicePRS;
		}

		public COMSET ComSet { get; private set; } = new();
		public SKCom SKCom { get; } = new();
		public ProtocolCode Protocol => SKCom.Code;
		public bool ComPortOpen { get; set; }
		public List<ItemCommonInfo> CommonInfos { get; set; }
		public List<ItemCommonInfo> SifCommonInfos { get; set; }
		public List<ItemCommonInfo> AllCommon { get; set; }
		public List<(string Address, ushort Size, short TimeOut)> BlockRWItems { get; set; }
		public List<(string, ushort, short)> BlockMonitorItems { get; set; }
		public List<(string, ushort, short)> BlockUpdateItems { get; set; }

		public void UpdateComSet(COMSET comSet)
		{
			ComSet = comSet;
			MakeComName(ComSet);
			LoadComSet();
		}

		/// <summary>
		/// Lists the serial ports of this machine; a port no longer there gives way to the first one.
		/// </summary>
		public void MakeComName(COMSET comSet)
		{
			comSet.PortList = new(SerialPort.GetPortNames().Order());
			if (!comSet.PortList.Contains(comSet.Port))
			{
				comSet.Port = comSet.PortList.FirstOrDefault() ?? string.Empty;
			}
		}

		public void LoadComSet()
		{
			SetCom(ComSet.Protocol, ComSet.Speed, ComSet.Databit, ComSet.Parity, ComSet.Stopbit);
			SKCom.TimeOut = ComSet.TimeOut;
			SKCom.MaxRevWait = ComSet.MaxRevWait;
			SKCom.SendWait = ComSet.Sendwait;
		}

		public void BootModeSetCom(Firmware fw)
		{
			SetCom(fw.Protocol, fw.Speed, fw.Databit, fw.Parity, fw.Stopbit);
		}

		void SetCom(string protocol, string speed, string databit, string parity, int stopbit)
		{
			SKCom.PortName = ComSet.Port;
			SKCom.Port.BaudRate = int.Parse(speed);
			SKCom.Port.DataBits = int.Parse(databit);
			SKCom.Port.Parity = Enum.Parse<Parity>(parity);
			SKCom.Port.StopBits = (StopBits)ComSet.StopbitList[stopbit];
			SKCom.SetProtocol(protocol);
		}

		public string GetEqAddr(int eqNo)
		{
			return eqNo.ToString("X2");
		}

		/// <summary>
		/// Reads the unit's model code: 2 when it is this model, 3 when it is another, 1 when no
		/// good reply came (or the port would not open).
		/// </summary>
		public short ConnectChk(int eqNo)
		{
			string res = Comm(GetEqAddr(eqNo), Protocol.ReadCode, "0000", "0001", 1, ComSet.TimeOut);
			if (ComErrMk(eqNo, res) != Ecst.ComNoError)
			{
				return (short)ResultCode.RESULT_CODE_ERROR_RECIVE;
			}
			return (short)(API.ConvHexToInt(SKCom.GetNData(res)) == devicePRS ? ResultCode.RESULT_CODE_NORMAL : ResultCode.RESULT_CODE_ERROR_SEND);
		}

		/// <summary>
		/// Reads count words from address and puts them into the items of unit eqNo.
		/// </summary>
		public Ecst OneItemRead(int eqNo, string address, int count, int timeOut)
		{
			string res = Comm(GetEqAddr(eqNo), Protocol.ReadCode, address.Substring(0, 4), count.ToString("X4"), 1, timeOut);
			Ecst rc = ComErrMk(eqNo, res);
			if (rc == Ecst.ComNoError)
			{
				SetValues(eqNo, address, SKCom.GetNData(res));
			}
			return rc;
		}

		/// <summary>
		/// Writes dataNo words of hexValue from the item's address (a block write when isBlockSet or
		/// more than one word) and, when the unit accepts them, puts them into the items.
		/// </summary>
		public Ecst OneItemWrite(ItemCommonInfo item, int dataNo, string hexValue, bool isBlockSet, int timeOut)
		{
			string data = hexValue.Substring(0, dataNo * 4);
			string code = isBlockSet || dataNo > 1 ? Protocol.BlkWriteCode : Protocol.WriteCode;
			string res = Comm(GetEqAddr(item.Instrument), code, item.Address.Substring(0, 4), data, 1, timeOut);
			Ecst rc = ComErrMk(item.Instrument, res);
			if (rc == Ecst.ComNoError)
			{
				SetValues(item.Instrument, item.Address, data);
			}
			return rc;
		}

		public string ReadDT(string eqAddr, string addr, int retry, int timeOut)
		{
			return ReadDT(eqAddr, addr, "0001", retry, timeOut);
		}

		public string ReadDT(string eqAddr, string addr, string count, int retry, int timeOut)
		{
			return Comm(eqAddr, Protocol.ReadCode, addr, count, retry, timeOut);
		}

		public string WriteDT(string eqAddr, string addr, string data, string count, string useReg, int retry, int timeOut)
		{
			return Comm(eqAddr, API.ConvHexToInt(count) > 1 ? Protocol.BlkWriteCode : Protocol.WriteCode, addr, data, retry, timeOut);
		}

		public Ecst ComErrMk(int eqNo, string res)
		{
			return SKCom.Check(res, GetEqAddr(eqNo));
		}

		string Comm(string eqAddr, string code, string addr, string data, int retry, int timeOut)
		{
			if (!ComPortOpen)
			{
				SKCom.PortClose();
				ComPortOpen = SKCom.PortOpen();
			}
			if (!ComPortOpen)
			{
				return null;
			}
			SKCom.TimeOut = timeOut;
			return SKCom.RWcomm(eqAddr, Protocol.SubCode, code, addr, data, retry);
		}

		/// <summary>
		/// Puts hex words, read or written from address on, into the items of unit eqNo. A type 7
		/// item takes two words, high then low; types 2 and 8 are unsigned, the others signed.
		/// </summary>
		void SetValues(int eqNo, string address, string data)
		{
			int start = API.ConvHexToInt(address.Substring(0, 4));
			for (int i = 0; i < data.Length / 4; i++)
			{
				ItemCommonInfo item = AllCommon?.Find(x => x.Instrument == eqNo && x.Address == $"{start + i:X4}H");
				if (item == null)
				{
					continue;
				}
				short word = (short)API.ConvHexToInt(data.Substring(i * 4, 4));
				if (item.ValueType == 7)
				{
					item.Value = (uint)((word << 16) + (ushort)API.ConvHexToInt(data.Substring(++i * 4, 4)));
				}
				else
				{
					item.Value = item.ValueType == 2 || item.ValueType == 8 ? (ushort)word : word;
				}
			}
		}
	}
}

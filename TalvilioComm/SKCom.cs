using System.IO.Ports;
using System.Text;
using TalvilioDBase;
using TalvilioDBase.Helpers;

namespace TalvilioComm
{
	/// <summary>
	/// The command codes of the protocol in use.
	/// </summary>
	public class ProtocolCode
	{
		public string SubCode { get; set; } = string.Empty;
		public string ReadCode { get; set; } = "03";
		public string WriteCode { get; set; } = "06";
		public string BlkWriteCode { get; set; } = "10";
	}

	/// <summary>
	/// The serial link: builds a request frame, sends it and waits for the reply.
	/// Talvilio: STX, unit, sub code, command, address (4 hex), data (count or words), sum (2 hex), ETX;
	/// the sum is the low byte of the sum of the characters between STX and the sum.
	/// A Modbus ASCII or Talvilio reply is kept as received, a Modbus RTU reply as hex digits.
	/// </summary>
	public class SKCom
	{
		internal readonly SerialPort Port = new();
		internal readonly ProtocolCode Code = new();
		internal string Protocol = string.Empty;
		internal string PortName = string.Empty;
		internal int TimeOut;
		internal int MaxRevWait;
		internal int SendWait;
		string last;

		public bool PortOpen()
		{
			try
			{
				Port.PortName = PortName;
				Port.Open();
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		public void PortClose()
		{
			Port.Close();
		}

		internal void SetProtocol(string protocol)
		{
			Protocol = protocol;
			bool t = protocol == "Talvilio";
			Code.SubCode = t ? "00" : string.Empty;
			Code.ReadCode = t ? "RD" : "03";
			Code.WriteCode = t ? "WD" : "06";
			Code.BlkWriteCode = t ? "WB" : "10";
		}

		/// <summary>
		/// Sends one request, up to retry times until a reply passes the check; a read sends the
		/// word count as data ("" reads one word). Returns the last reply, null when none came.
		/// </summary>
		public string RWcomm(string eqAddr, string subCode, string cmdCode, string addr, string data, int retry)
		{
			if (cmdCode == Code.ReadCode && data == string.Empty)
			{
				data = "0001";
			}
			byte[] req;
			if (Protocol == "Talvilio")
			{
				string body = eqAddr + subCode + cmdCode + addr + data;
				req = Encoding.ASCII.GetBytes("\x02" + body + Sum(body) + "\x03");
			}
			else
			{
				if (cmdCode == Code.BlkWriteCode)
				{
					data = (data.Length / 4).ToString("X4") + (data.Length / 2).ToString("X2") + data;
				}
				byte[] pdu = Convert.FromHexString(eqAddr + cmdCode + addr + data);
				ushort crc = Crc(pdu);
				req = Protocol == "Modbus ASCII"
					? Encoding.ASCII.GetBytes(":" + Convert.ToHexString(pdu) + Lrc(pdu).ToString("X2") + "\r\n")
					: [.. pdu, (byte)crc, (byte)(crc >> 8)];
			}
			// The monitor timer and the screens share the port: one request at a time.
			lock (Port)
			{
				int n = 0;
				do
				{
					last = Exchange(req);
				}
				while (Check(last, eqAddr) != Ecst.ComNoError && ++n < retry);
				return last;
			}
		}

		/// <summary>
		/// The data of a read reply (res, or the last reply) as hex words, or word no (1-based).
		/// </summary>
		public string GetNData(string res = null, int no = 0)
		{
			res ??= last;
			string data = Protocol switch
			{
				"Talvilio" => res[7..^3],
				"Modbus ASCII" => res.Substring(7, API.ConvHexToInt(res.Substring(5, 2)) * 2),
				_ => res.Substring(6, API.ConvHexToInt(res.Substring(4, 2)) * 2),
			};
			return no > 0 ? API.Mid(data, no * 4 - 3, 4) : data;
		}

		string Exchange(byte[] req)
		{
			try
			{
				Port.DiscardInBuffer();
				Thread.Sleep(SendWait);
				Port.Write(req, 0, req.Length);
				List<byte> rx = new();
				// TimeOut is the wait for the reply to begin and between its bytes; MaxRevWait caps the whole reply.
				DateTime end = DateTime.Now.AddMilliseconds(TimeOut);
				DateTime cap = DateTime.Now.AddMilliseconds(MaxRevWait);
				while (!Done(rx))
				{
					if (Port.BytesToRead > 0)
					{
						rx.Add((byte)Port.ReadByte());
						end = DateTime.Now.AddMilliseconds(TimeOut);
					}
					else if (DateTime.Now > end || DateTime.Now > cap)
					{
						return null;
					}
					else
					{
						Thread.Sleep(1);
					}
				}
				return Protocol == "Talvilio" || Protocol == "Modbus ASCII" ? Encoding.ASCII.GetString(rx.ToArray()) : Convert.ToHexString(rx.ToArray());
			}
			catch (Exception)
			{
				return null;
			}
		}

		bool Done(List<byte> rx) => rx.Count > 0 && Protocol switch
		{
			"Talvilio" => rx[^1] == 3,
			"Modbus ASCII" => rx[^1] == '\n',
			_ => rx.Count >= 5 && rx.Count >= ((rx[1] & 0x80) != 0 ? 5 : rx[1] == 3 ? rx[2] + 5 : 8),
		};

		/// <summary>
		/// No reply, a broken frame, a wrong check sum, a Modbus exception or another unit's
		/// address is an error; otherwise ComNoError.
		/// </summary>
		internal Ecst Check(string res, string eqAddr)
		{
			if (string.IsNullOrEmpty(res))
			{
				return Ecst.NoResponse;
			}
			try
			{
				if (Protocol == "Talvilio")
				{
					if (res.Length < 6 || res[0] != '\x02' || res[^1] != '\x03')
					{
						return Ecst.FrameError;
					}
					if (Sum(res[1..^3]) != res[^3..^1])
					{
						return Ecst.CheckSumError;
					}
				}
				else
				{
					bool ascii = Protocol == "Modbus ASCII";
					if (ascii && (res[0] != ':' || !res.EndsWith("\r\n")))
					{
						return Ecst.FrameError;
					}
					byte[] b = Convert.FromHexString(ascii ? res[1..^2] : res);
					if (b.Length < 4)
					{
						return Ecst.FrameError;
					}
					if (ascii ? Lrc(b[..^1]) != b[^1] : Crc(b[..^2]) != (b[^2] | b[^1] << 8))
					{
						return Ecst.CheckSumError;
					}
					if ((b[1] & 0x80) != 0)
					{
						return Ecst.Nak;
					}
					res = " " + Convert.ToHexString(b);
				}
				return res.Substring(1, 2) == eqAddr ? Ecst.ComNoError : Ecst.FrameError;
			}
			catch (FormatException)
			{
				return Ecst.FrameError;
			}
		}

		static string Sum(string body) => (body.Sum(c => c) & 0xFF).ToString("X2");

		static byte Lrc(byte[] b) => (byte)-b.Sum(x => x);

		static ushort Crc(byte[] b)
		{
			int crc = 0xFFFF;
			foreach (byte x in b)
			{
				crc ^= x;
				for (int i = 0; i < 8; i++)
				{
					crc = (crc & 1) != 0 ? crc >> 1 ^ 0xA001 : crc >> 1;
				}
			}
			return (ushort)crc;
		}
	}
}

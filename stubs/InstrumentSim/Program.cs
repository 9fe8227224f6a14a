// Stand-in for the instrument: there is no device here. It opens a serial port (one end of a
// socat pseudo-terminal pair) and answers Talvilio, Modbus RTU and Modbus ASCII requests for its
// unit from a register map that keeps what is written; register 0000 holds the model (PRS) code.
// Usage: dotnet InstrumentSim.dll <port> <PRS code> [unit, default 1]
using System.IO.Ports;
using System.Text;

var port = new SerialPort(args[0]);
port.Open();
int unit = args.Length > 2 ? int.Parse(args[2]) : 1;
var reg = new Dictionary<int, int> { [0] = int.Parse(args[1]) };
var rx = new List<byte>();
Console.WriteLine("ready");

string Sum(string s) => (s.Sum(c => c) & 0xFF).ToString("X2");
string Words(int addr, int count) => string.Concat(Enumerable.Range(addr, count).Select(a => reg.GetValueOrDefault(a).ToString("X4")));
void Store(int addr, string data)
{
	for (int i = 0; i < data.Length / 4; i++)
	{
		reg[addr + i] = Convert.ToInt32(data.Substring(i * 4, 4), 16);
	}
}
ushort Crc(byte[] b)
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
// A Modbus request (unit, function, address, ...) gives the reply without its check.
byte[] Modbus(byte[] q)
{
	int addr = q[2] << 8 | q[3], n = q[4] << 8 | q[5];
	string hex = Convert.ToHexString(q);
	switch (q[1])
	{
		case 3:
			return Convert.FromHexString(hex[..4] + (n * 2).ToString("X2") + Words(addr, n));
		case 6:
			Store(addr, hex.Substring(8, 4));
			return q[..6];
		case 0x10:
			Store(addr, hex.Substring(14, n * 4));
			return q[..6];
	}
	return [q[0], (byte)(q[1] | 0x80), 1];
}

while (true)
{
	rx.Add((byte)port.ReadByte());
	byte[] reply = null;
	if (rx[0] == 2)
	{
		if (rx[^1] != 3)
		{
			continue;
		}
		// STX unit(2) sub(2) command(2) address(4) data sum(2) ETX
		string body = Encoding.ASCII.GetString(rx.ToArray())[1..^3];
		string head = body[..6], cmd = body.Substring(4, 2), data = body[10..];
		int addr = Convert.ToInt32(body.Substring(6, 4), 16);
		if (Convert.ToInt32(body[..2], 16) == unit)
		{
			if (cmd == "RD")
			{
				head += Words(addr, Convert.ToInt32(data, 16));
			}
			else
			{
				Store(addr, data);
			}
			reply = Encoding.ASCII.GetBytes("\x02" + head + Sum(head) + "\x03");
		}
	}
	else if (rx[0] == ':')
	{
		if (rx[^1] != '\n')
		{
			continue;
		}
		byte[] q = Convert.FromHexString(Encoding.ASCII.GetString(rx.ToArray())[1..^4]);
		if (q[0] == unit)
		{
			byte[] r = Modbus(q);
			reply = Encoding.ASCII.GetBytes(":" + Convert.ToHexString(r) + ((byte)-r.Sum(x => x)).ToString("X2") + "\r\n");
		}
	}
	else
	{
		if (rx.Count < 8 || rx[1] == 0x10 && rx.Count < 9 + rx[6])
		{
			continue;
		}
		byte[] q = rx.ToArray()[..^2];
		if (q[0] == unit)
		{
			byte[] r = Modbus(q);
			ushort crc = Crc(r);
			reply = [.. r, (byte)crc, (byte)(crc >> 8)];
		}
	}
	rx.Clear();
	if (reply != null)
	{
		port.Write(reply, 0, reply.Length);
	}
}

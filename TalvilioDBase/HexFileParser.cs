namespace TalvilioDBase
{
	/// <summary>
	/// Reads an Intel HEX text line by line. Each data record (type 00) becomes one HexData
	/// entry; other record types add none. A bad line is reported in ParseErrorInfo.
	/// </summary>
	public class HexFileParser
	{
		public class HexRecord
		{
			public int Offset { get; set; }
			public string Data { get; set; } = string.Empty;
		}

		public List<HexRecord> HexData { get; } = new();
		public List<string> ParseErrorInfo { get; } = new();

		public void clearParseInfo()
		{
			HexData.Clear();
			ParseErrorInfo.Clear();
		}

		public void parseLine(int lineNo, string line)
		{
			line = line.Trim();
			if (line.Length == 0)
			{
				return;
			}
			byte[] bytes;
			try
			{
				if (line[0] != ':' || line.Length % 2 == 0)
				{
					throw new FormatException();
				}
				bytes = Convert.FromHexString(line.AsSpan(1));
			}
			catch (FormatException)
			{
				ParseErrorInfo.Add($"{lineNo}: not a hex record");
				return;
			}
			if (bytes.Length < 5 || bytes.Length != bytes[0] + 5)
			{
				ParseErrorInfo.Add($"{lineNo}: wrong length");
				return;
			}
			int sum = 0;
			foreach (byte b in bytes)
			{
				sum += b;
			}
			if ((sum & 0xFF) != 0)
			{
				ParseErrorInfo.Add($"{lineNo}: check sum error");
				return;
			}
			if (bytes[3] == 0x00)
			{
				HexData.Add(new HexRecord
				{
					Offset = (bytes[1] << 8) | bytes[2],
					Data = line.Substring(9, bytes[0] * 2),
				});
			}
		}
	}
}

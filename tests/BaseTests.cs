/*
 * Feeds HexFileParser an extended-address record, a good data record at 2080 and one at 2090 whose
 * sum byte D3 does not bring the total to zero (42 would), so only the first is kept.
 */
using TalvilioDBase;

namespace Tests
{
	public class BaseTests
	{
		[Fact]
		public void HexReaderKeepsDataRecordsAndReportsABadLine()
		{
			var hex = new HexFileParser();
			hex.clearParseInfo();
			hex.parseLine(0, ":020000040000FA");
			hex.parseLine(1, ":042080000102030452");
			hex.parseLine(2, ":0420900001020304D3");
			Assert.Single(hex.HexData);
			Assert.Equal(0x2080, hex.HexData[0].Offset);
			Assert.Equal("01020304", hex.HexData[0].Data);
			Assert.Single(hex.ParseErrorInfo);
		}
	}
}

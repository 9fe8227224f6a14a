/*
 * Checks QPM1.Programs: version text, the register table with its names and lists, display
 * formatting, model-number decoding and write-back, PLC config requests, graph items, firmware and
 * registers with special display rules.
 */
using TalvilioDBase;
using R = QPM1.Properties.Resources;

namespace Tests
{
	public class QPM1Tests
	{
		[Fact]
		public void VersionIsShownAsMajorDotMinor()
		{
			var programs = new QPM1.Programs();
			// Each byte is read as a decimal number: 0x1A0C gives 26 and 12.
			Assert.Equal("1.05", programs.MakeVersion(0x0105));
			Assert.Equal("26.12", programs.MakeVersion(0x1A0C));
		}

		[Fact]
		public void RegisterTableHoldsEveryAddressForInstruments0To16()
		{
			var p = new QPM1.Programs();
			var items = p.GetItemCommonInfos();
			// Each address must appear once for every instrument, 0 to 16, in that order.
			Assert.All(items.GroupBy(x => x.Address), g => Assert.Equal(Enumerable.Range(0, 17), g.Select(x => (int)x.Instrument)));
			var item = p.GetItemCommonInfo("01F4H", 3);
			Assert.Equal((R.Comm_01F4H, "0.0", R.Unit_09), (item.Name, item.DisplayValue, item.Unit));
			Assert.Equal("Read", p.GetGroupName("0"));
			Assert.Equal("Get data", p.GetBranchName("1"));
			// 17 instruments means 130 addresses per instrument.
			Assert.Equal(130, items.Count / 17);
			Assert.All(items, x => Assert.DoesNotContain(new[] { x.Name, p.GetGroupName(x.GroupNumber.ToString()), p.GetBranchName(x.BranchNumber.ToString()) }, s => s == null));
		}

		[Fact]
		public void ValueChangeAndBlockRefreshReformatTheDisplay()
		{
			var p = new QPM1.Programs();
			var item = p.GetItemCommonInfo("01F4H", 2);
			item.Value = 1234;
			// One decimal place turns 1234 into "123.4".
			Assert.Equal("123.4", item.DisplayValue);
			item.DecimalPoint = 2;
			// RequestUpdate over the block list for instrument 2 redoes the text with the new two
			// decimal places.
			p.RequestUpdate(p.GetRWItems(), 2);
			Assert.Equal("12.34", item.DisplayValue);
		}

		[Fact]
		public void DevModelNumberFollowsRegistersAndWritesBackOnce()
		{
			var p = new QPM1.Programs();
			var models = p.GetDevModels();
			Assert.Equal((17, 16), (models.Count, models[16].Instrument));
			var m = models[0];
			p.GetItemCommonInfo("04B8H", 0).Value = 5;
			p.GetItemCommonInfo("04B9H", 0).Value = 1;
			// With 04B8H = 5 and 04B9H = 1 on instrument 0, the model reads "QPM1-PI16APT".
			Assert.Equal("QPM1-PI16APT", m.ModelNumber);
			var output = m.ItemFlags[1];
			int writes = 0;
			output.Item.PropertyChanged += (s, e) => writes += e.PropertyName == "Value" ? 1 : 0;
			output.BitDetails[2].Status = true;
			m.Change = true;
			// Choosing entry 2 of the second flag and setting Change writes 2 into its register
			// exactly once, and the model letter P becomes C.
			Assert.Equal(("QPM1-PI16ACT", 2L, 1), (m.ModelNumber, output.Item.Value, writes));
		}

		[Fact]
		public void PlcConfigRequestShowsRowsOnceAndGraphItemsAreInTheTable()
		{
			var p = new QPM1.Programs();
			var models = p.GetPLCModels();
			var sif = p.GetSifItemCommonInfos();
			for (int i = 0; i < 2; i++)
			{
				models[i].ItemRegAddrStart = sif.Find(x => x.Instrument == i && x.Address == "0384H");
				models[i].ItemModelNumber = sif.Find(x => x.Instrument == i && x.Address == "0387H");
				models[i].IsRequestConfig = true;
				// IsRequestConfig falls back to false right after it is set. Instrument 0 then
				// shows its model-number item and instrument 1 its start-address item.
				Assert.False(models[i].IsRequestConfig);
				Assert.Equal((i == 1, i == 0), (models[i].ItemRegAddrStart.Visible, models[i].ItemModelNumber.Visible));
			}
			var graph = p.GetGraphItems();
			Assert.Equal(17, graph.Count);
			// Each instrument's graph list has 16 entries flagged true and 3 flagged false, none
			// with a null item.
			Assert.All(graph, g => Assert.Equal((16, 3, true), (g.Count(x => x.Item2), g.Count(x => !x.Item2), g.All(x => x.Item1 != null))));
		}

		[Fact]
		public void FirmwareStartsAtTheFirstRecordAt2080()
		{
			var fw = Assert.Single(new QPM1.Programs().GetFirmwares());
			// HexStartAddr indexes HexData, and the record it names starts at 0x2080.
			Assert.Equal(0x2080, fw.Hex.HexData[fw.HexStartAddr].Offset);
			Assert.Empty(fw.Hex.ParseErrorInfo);
		}

		[Fact]
		public void ListsFollowTheirResourceNames()
		{
			var p = new QPM1.Programs();
			Assert.Equal(new object[] { R.ItemList_0156H_00, "" }, p.GetItemCommonInfo("0156H", 0).ItemList);
			var bits = p.GetItemCommonInfo("0408H", 0).ItemList;
			// The bit list runs from B15 down to B00.
			Assert.Equal((16, R.ItemList_0408H_15, R.ItemList_0408H_00), (bits.Count, bits[0], bits[15]));
			var sif = p.GetSifItemCommonInfos().FindAll(x => x.Instrument == 0);
			Assert.Equal(10, sif.Find(x => x.Address == "0388H").ItemList.Count);
			var setting = sif.Find(x => x.Address == "038AH").ItemList.Cast<SifBit>().ToList();
			Assert.Equal((R.SifComm_S_0085, R.SifComm_S_0108), (setting[0].Name, setting[15].Name));
			Assert.Equal(R.SifComm_M_0001, ((SifBit)sif.Find(x => x.Address == "0388H").ItemList[0]).Name);
		}

		[Fact]
		public void SpecialRegistersAreShownByTheirOwnRules()
		{
			var p = new QPM1.Programs();
			p.GetItemCommonInfo("04BDH", 0).Value = 0x0105;
			Assert.Equal("V1.05", p.GetSoftVersion());
			var date = p.GetItemCommonInfo("04BEH", 0);
			date.Value = 0x0315;
			Assert.Equal("0315", date.DisplayValue);
			date.DisplayValue = "";
			date.RequestToProduct = 5;
			// With the display cleared, setting RequestToProduct to 5 leaves it at 1 and brings
			// back the text "0315".
			Assert.Equal((1, "0315"), (date.RequestToProduct, date.DisplayValue));
			// A write to 0000H is allowed 500, a write to 04BEH 100.
			Assert.Equal((500, 100), (p.CheckWriteTimeOut(p.GetItemCommonInfo("0000H", 0)), p.CheckWriteTimeOut(date)));
			Assert.Equal((R.Explanation_04BEH, ""), (p.GetItemCommonInfo("04BEH", 1).Explanation, date.Explanation));
		}
	}
}

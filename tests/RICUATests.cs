/*
 * Checks RICUA.Programs: its register table, where names and list entries are made from the
 * address strings, version text, and model-number decoding with write-back.
 */
namespace Tests
{
	public class RICUATests
	{
		[Fact]
		public void RegisterTableHoldsEveryAddressForInstruments0To16()
		{
			var programs = new RICUA.Programs();
			// 35 addresses for each of the 17 instruments, and no SIF items.
			Assert.Equal(35 * 17, programs.GetItemCommonInfos().Count);
			Assert.Empty(programs.GetSifItemCommonInfos());
			var item = programs.GetItemCommonInfo("0200H", 16);
			Assert.Equal("0200H", item.Name);
			Assert.Equal("2030", item.DisplayValue);
			Assert.Equal("01", programs.GetItemCommonInfo("0010H", 3).Unit);
			Assert.Equal("0004H_19", programs.GetItemCommonInfo("0004H", 0).ItemList[19]);
			Assert.Equal("1", programs.GetGroupName("1"));
			Assert.Equal("4", programs.GetBranchName("4"));
		}

		[Fact]
		public void ValueChangeReformatsDisplayAndVersion()
		{
			var programs = new RICUA.Programs();
			var item = programs.GetItemCommonInfo("0201H", 1);
			item.Value = 0x0102;
			Assert.Equal("1.02", item.DisplayValue);
			Assert.Equal("V1.02", programs.GetSoftVersion());
		}

		[Fact]
		public void DevModelFollowsRegisterAndWritesBackOnce()
		{
			var programs = new RICUA.Programs();
			var models = programs.GetDevModels();
			Assert.Equal((17, 16), (models.Count, models[16].Instrument));
			var model = models[2];
			programs.GetItemCommonInfo("0001H", 2).Value = 1;
			// Register value 1 on instrument 2 gives "RI-C1-2A".
			Assert.Equal("RI-C1-2A", model.ModelNumber);
			model.ItemFlags[0].BitDetails[2].Status = true;
			model.Change = true;
			// Choosing entry 2 and setting Change writes 2 into 0001H and clears IsValueChange.
			Assert.Equal(2, programs.GetItemCommonInfo("0001H", 2).Value);
			Assert.False(model.IsValueChange);
			programs.GetItemCommonInfo("0001H", 2).Value = 5;
			// Value 5 yields no digit here, so the model shows □ in its place.
			Assert.Equal("RI-C□-2A", model.ModelNumber);
		}

		[Fact]
		public void MonitorBitListsHold16EntriesB15First()
		{
			var programs = new RICUA.Programs();
			foreach (var address in new[] { "0103H", "0104H" })
			{
				var list = programs.GetItemCommonInfo(address, 0).ItemList;
				Assert.Equal(16, list.Count);
				Assert.Equal(address + "_15", list[0]);
				Assert.Equal(address + "_00", list[15]);
			}
		}
	}
}

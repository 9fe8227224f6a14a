/*
 * Checks RICUD.Programs: its eight-address table, bit lists given B15 first, which monitor bits
 * are writable, and the model code in 0200H driving the device model and being written back.
 */
using TalvilioDBase;

namespace Tests
{
	public class RICUDTests
	{
		[Fact]
		public void RegisterTableHoldsNamedAddressesForInstruments0To16()
		{
			var programs = new RICUD.Programs();
			Assert.Equal(8 * 17, programs.GetItemCommonInfos().Count);
			var item = programs.GetItemCommonInfo("0200H", 16);
			Assert.Equal("0200H", item.Name);
			// The 0200H list is indexed by ModelCodeType, so each code's position holds its model
			// name.
			Assert.Equal("TR550", item.ItemList[(int)ModelCodeType._TR550]);
			Assert.Equal("0", programs.GetGroupName("0"));
		}

		[Fact]
		public void MonitorBitListsHold16EntriesB15First()
		{
			var programs = new RICUD.Programs();
			foreach (var address in new[] { "0103H", "0106H", "0003H" })
			{
				var list = programs.GetItemCommonInfo(address, 0).ItemList;
				Assert.Equal(16, list.Count);
				Assert.Equal(address + "_15", list[0]);
				Assert.Equal(address + "_00", list[15]);
			}
		}

		[Fact]
		public void MonitorBitsCanBeSetOnlyOnAWritableRegister()
		{
			var programs = new RICUD.Programs();
			// Each bit of 0106H can be set, while none of 0103H can.
			Assert.All(new ItemFlag { Item = programs.GetItemCommonInfo("0106H", 0) }.BitDetails, b => Assert.True(b.IsBitRW));
			Assert.All(new ItemFlag { Item = programs.GetItemCommonInfo("0103H", 0) }.BitDetails, b => Assert.False(b.IsBitRW));
		}

		[Fact]
		public void ModelCodeChangeIsSeenByPropertyChanged()
		{
			var item = new RICUD.Programs().GetItemCommonInfo("0200H", 1);
			var seen = new List<string>();
			item.PropertyChanged += (s, e) => seen.Add(e.PropertyName);
			item.Value = (long)ModelCodeType._TR200;
			Assert.Contains("Value", seen);
			// Even for a model code, the display shows the number itself, 2, not a model name.
			Assert.Equal("2", item.DisplayValue);
		}

		[Fact]
		public void DevModelFollowsModelCodeAndWritesBackOnce()
		{
			var programs = new RICUD.Programs();
			var model = programs.GetDevModels()[16];
			var code = programs.GetItemCommonInfo("0200H", 16);
			code.Value = (long)ModelCodeType._TR320;
			Assert.Equal("TR320", model.ModelNumber);
			model.ItemFlags[0].BitDetails[(int)ModelCodeType._6000UIII].Status = true;
			model.Change = true;
			// Choosing the _6000UIII entry and setting Change writes that code into 0200H and
			// clears IsValueChange.
			Assert.Equal((long)ModelCodeType._6000UIII, code.Value);
			Assert.False(model.IsValueChange);
		}
	}
}

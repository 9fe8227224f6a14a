/*
 * Declares what each model's data service supplies: the register table of normal and SIF items,
 * looked up by address and instrument number, group and branch names by id, device, PLC, clear and
 * firmware lists, port settings, and block lists of (string, ushort, short) tuples for monitoring,
 * graphs and reads and writes. RequestUpdate takes such a block list and an instrument number; the
 * QPM1 tests show it redoing that instrument's display text.
 */
using System.Collections.ObjectModel;

namespace TalvilioDBase.Services
{
	/// <summary>
	/// What one model's data service gives the program: its register table, names, blocks,
	/// models, clear actions, port settings and firmware.
	/// </summary>
	public interface IDataServices
	{
		ObservableCollection<DevModel> GetDevModels();
		ObservableCollection<PLCModel> GetPLCModels();
		Ecst CheckSetting(ItemCommonInfo item);
		short CheckWriteTimeOut(ItemCommonInfo item);
		string GetBranchName(string id);
		string GetGroupName(string id);
		COMSET GetComSet();
		DevAction GetDevActionSupport(bool license);
		ItemCommonInfo GetItemCommonInfo(string address, int eqNo);
		List<ItemCommonInfo> GetItemCommonInfos();
		List<ItemCommonInfo> GetSifItemCommonInfos();
		string GetSoftVersion();
		List<(string, ushort, short)> GetMonitorItems();
		List<List<(ItemCommonInfo, bool)>> GetGraphItems();
		List<(string, ushort, short)> GetRWItems();
		ObservableCollection<ClearDetail> GetDevClearModels();
		string GetModelName();
		void RequestUpdate(List<(string, ushort, short)> BlockItems, ushort EqNo);
		List<(string, ushort, short)> RequestUpdateItems(ItemCommonInfo item);
		ObservableCollection<Firmware> GetFirmwares();
	}
}

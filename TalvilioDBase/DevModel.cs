using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace TalvilioDBase
{
	/// <summary>
	/// The DEV model of one instrument: its model number follows the positions of its item flags.
	/// </summary>
	public partial class DevModel : ObservableObject
	{
		[ObservableProperty] private ushort instrument;
		[ObservableProperty] private bool optionVisible;
		[ObservableProperty] private ObservableCollection<ItemFlag> itemFlags = new();
		[ObservableProperty] private string modelNumber = string.Empty;
		[ObservableProperty] private bool change;
		[ObservableProperty] private bool isValueChange;
	}

	/// <summary>
	/// A register shown as a row of positions (BitDetails), one of which is on.
	/// </summary>
	public partial class ItemFlag : ObservableObject
	{
		[ObservableProperty] private ItemCommonInfo item;
		[ObservableProperty] private ObservableCollection<BitDetail> bitDetails = new(Enumerable.Range(0, 16).Select(_ => new BitDetail()));

		/// <summary>
		/// The bits of a register that the monitors write (RW, WOnly, RWParaErase, TrendReport) can be set.
		/// </summary>
		partial void OnItemChanged(ItemCommonInfo value)
		{
			bool isBitRW = value?.ReadWriteProperty is (int)RWType.RW or (int)RWType.WOnly or (int)RWType.RWParaErase or (int)RWType.TrendReport;
			foreach (var bitDetail in BitDetails)
			{
				bitDetail.IsBitRW = isBitRW;
			}
		}
	}

	public partial class BitDetail : ObservableObject
	{
		[ObservableProperty] private bool isVisible;
		[ObservableProperty] private bool isEnable = true;
		[ObservableProperty] private string content = string.Empty;
		[ObservableProperty] private string detail = string.Empty;
		[ObservableProperty] private bool status;
		[ObservableProperty] private ushort bitNo;
		[ObservableProperty] private bool isBitRW;
	}
}

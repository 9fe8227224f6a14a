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

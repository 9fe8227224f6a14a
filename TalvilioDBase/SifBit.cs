using CommunityToolkit.Mvvm.ComponentModel;

namespace TalvilioDBase
{
	/// <summary>
	/// One bit of a SIF register, listed in the item list of its SIF item.
	/// </summary>
	public partial class SifBit : ObservableObject
	{
		[ObservableProperty] private ushort instrument;
		[ObservableProperty] private string address = string.Empty;
		[ObservableProperty] private ushort rowNumber;
		[ObservableProperty] private string name = string.Empty;
		[ObservableProperty] private ushort bitNumber;
		[ObservableProperty] private bool bitCheck;
		[ObservableProperty] private ushort byteNumber;
		[ObservableProperty] private int readWriteProperty;
		[ObservableProperty] private string plcAddress = string.Empty;
		[ObservableProperty] private bool bitIsHitTestVisible = true;
	}
}

using CommunityToolkit.Mvvm.ComponentModel;

namespace TalvilioDBase
{
	/// <summary>
	/// A firmware image of one model and the settings used to write it.
	/// </summary>
	public partial class Firmware : ObservableObject
	{
		[ObservableProperty] private string name = string.Empty;
		[ObservableProperty] private string versionAddr = string.Empty;
		[ObservableProperty] private string versionOld = string.Empty;
		[ObservableProperty] private string versionNew = string.Empty;
		[ObservableProperty] private int hexStartAddr;
		[ObservableProperty] private int hexHexDataOffset;
		[ObservableProperty] private int prsCheck;
		[ObservableProperty] private int bootMode;
		[ObservableProperty] private string protocol = string.Empty;
		[ObservableProperty] private string speed = string.Empty;
		[ObservableProperty] private string databit = string.Empty;
		[ObservableProperty] private string parity = string.Empty;
		[ObservableProperty] private int stopbit;
		[ObservableProperty] private HexFileParser hex = new();
		[ObservableProperty] private string note = string.Empty;
		[ObservableProperty] private List<(string addr, short value)> requestSetAddrs = new();
	}
}

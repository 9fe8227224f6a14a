using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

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
		[ObservableProperty] private ushort instrument;
		[ObservableProperty] private bool isWrite;
		[ObservableProperty] private ushort writeStep;
		[ObservableProperty] private bool isReWrite;
		[ObservableProperty] private bool isBootMode;
		public ObservableCollection<FWWriteSts> WriteStatus { get; } = new();

		/// <summary>
		/// Clears the result of the last version read or write.
		/// </summary>
		public void Reset()
		{
			VersionOld = string.Empty;
			IsWrite = IsReWrite = IsBootMode = false;
			WriteStep = 0;
			WriteStatus.Clear();
		}
	}

	/// <summary>
	/// One line of the write progress: the step's text and its state (1 running, 2 done, 3 failed).
	/// </summary>
	public partial class FWWriteSts : ObservableObject
	{
		[ObservableProperty] private string content = string.Empty;
		[ObservableProperty] private ushort status;
	}
}

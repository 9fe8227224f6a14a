using CommunityToolkit.Mvvm.ComponentModel;

namespace TalvilioDBase
{
	/// <summary>
	/// The state of one unit number of a model: chosen, shown, online, in error, waiting for a
	/// read/write or an update, and where its local values came from.
	/// </summary>
	public partial class DevFlag : ObservableObject
	{
		[ObservableProperty] private string content = string.Empty;
		[ObservableProperty] private bool isChecked;
		[ObservableProperty] private bool isVisible = true;
		[ObservableProperty] private bool isEnable = true;
		[ObservableProperty] private bool isOnline;
		[ObservableProperty] private bool isCanOnline;
		[ObservableProperty] private bool isComErr;
		[ObservableProperty] private bool isRequestRW;
		[ObservableProperty] private bool isRequestUpdate;
		[ObservableProperty] private bool isFileData;
		[ObservableProperty] private bool isCopyData;
		[ObservableProperty] private bool isModelChange;
	}
}

using CommunityToolkit.Mvvm.ComponentModel;

namespace TalvilioDBase
{
	/// <summary>
	/// The actions a model supports; a data service sets them with or without the licence.
	/// </summary>
	public partial class DevAction : ObservableObject
	{
		[ObservableProperty] private bool upload;
		[ObservableProperty] private bool download;
		[ObservableProperty] private bool comErrHistory;
		[ObservableProperty] private bool fileUpload;
		[ObservableProperty] private bool fileDownload;
		[ObservableProperty] private bool copyOnScreen;
		[ObservableProperty] private bool logAutoStart;
		[ObservableProperty] private bool portSearch;
		[ObservableProperty] private bool passUpdate;
		[ObservableProperty] private bool sif;
		[ObservableProperty] private bool modeChange;
		[ObservableProperty] private bool dataClear;
		[ObservableProperty] private bool exportData;
		[ObservableProperty] private bool firmwareUpdate;
	}
}

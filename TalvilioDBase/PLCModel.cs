/*
 * Every field becomes a public property whose setter raises PropertyChanged, which lets a bound
 * view track the flags, counts and item lists below.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace TalvilioDBase
{
	/// <summary>
	/// One PLC model of the SIF window: which parts it shows and its display settings.
	/// </summary>
	public partial class PLCModel : ObservableObject
	{
		[ObservableProperty] private bool isBranch;
		[ObservableProperty] private bool isFirstModel;
		[ObservableProperty] private bool isVisible;
		[ObservableProperty] private bool isVisInstrument;
		[ObservableProperty] private bool isVisSystem;
		[ObservableProperty] private bool isVisMonitor;
		[ObservableProperty] private bool isVisSetting;
		[ObservableProperty] private bool isVisPlcRegistor;
		[ObservableProperty] private bool isVisReadFile;
		[ObservableProperty] private bool isVisWriteFile;
		[ObservableProperty] private bool isVisRead;
		[ObservableProperty] private bool isVisWrite;
		/// <summary>
		/// These four are long, the same type as ItemCommonInfo.Value.
		/// </summary>
		[ObservableProperty] private long dispAddrStart;
		[ObservableProperty] private long dispRevWait;
		[ObservableProperty] private long dispSendWait;
		[ObservableProperty] private long dispModelNumber;
		[ObservableProperty] private ushort remMonitorItemMax;
		[ObservableProperty] private ushort remSettingItemMax;
		[ObservableProperty] private bool isRequestConfig;
		/// <summary>
		/// The four head items are nullable and start as null, so readers must allow for a missing
		/// item.
		/// </summary>
		[ObservableProperty] private ItemCommonInfo? itemRegAddrStart;
		[ObservableProperty] private ItemCommonInfo? itemRevWaitFromPLC;
		[ObservableProperty] private ItemCommonInfo? itemSendWaitToPLC;
		[ObservableProperty] private ItemCommonInfo? itemModelNumber;
		[ObservableProperty] private string name = string.Empty;
		[ObservableProperty] private ushort instrument;
		[ObservableProperty] private bool isSelected;
		/// <summary>
		/// The item collections start empty rather than null, so they can be bound and enumerated
		/// at once.
		/// </summary>
		[ObservableProperty] private ObservableCollection<ItemCommonInfo> systemItem = new();
		/// <summary>
		/// Assigning a new collection raises a change for the property itself; adding or removing
		/// entries is reported by the ObservableCollection.
		/// </summary>
		[ObservableProperty] private ObservableCollection<SifBit> monitorSifItems = new();
		[ObservableProperty] private ObservableCollection<SifBit> settingSifItems = new();
		[ObservableProperty] private ObservableCollection<SifBit> plcSifItems = new();
		[ObservableProperty] private ushort remMonitorItem;
		[ObservableProperty] private ushort remSettingItem;
	}
}

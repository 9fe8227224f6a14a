/*
 * Serial settings that ComCheck.UpdateComSet copies into SKCom after refreshing the port list.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace TalvilioDBase
{
	/// <summary>
	/// Serial port settings and the choices offered for each. Stopbit is an index into StopbitList.
	/// </summary>
	public partial class COMSET : ObservableObject
	{
		[ObservableProperty] private ObservableCollection<string> portList = new();
		[ObservableProperty] private string port = string.Empty;
		[ObservableProperty] private bool allPortSelect;
		[ObservableProperty] private bool isOnlineStart;
		[ObservableProperty] private ObservableCollection<string> protocolList = new();
		/// <summary>
		/// "Talvilio" and "Modbus ASCII" pick those framings; any other text sends Modbus RTU.
		/// </summary>
		[ObservableProperty] private string protocol = string.Empty;
		[ObservableProperty] private ObservableCollection<string> speedList = new();
		/// <summary>
		/// Speed, Databit and Parity are text: SetCom parses the first two as integers and Parity
		/// as a Parity enum name, so other text throws.
		/// </summary>
		[ObservableProperty] private string speed = string.Empty;
		[ObservableProperty] private ObservableCollection<string> databitList = new();
		[ObservableProperty] private string databit = string.Empty;
		[ObservableProperty] private ObservableCollection<string> parityList = new();
		[ObservableProperty] private string parity = string.Empty;
		[ObservableProperty] private ObservableCollection<int> stopbitList = new();
		[ObservableProperty] private int stopbit;
		/// <summary>
		/// Milliseconds, like Sendwait, the pause before each request, and MaxRevWait.
		/// </summary>
		[ObservableProperty] private int timeOut;
		[ObservableProperty] private int sendwait;
		[ObservableProperty] private int maxRevWait;
	}
}

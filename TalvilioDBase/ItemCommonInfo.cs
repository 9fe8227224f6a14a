/*
 * ComCheck.SetValues finds an item by Instrument and Address and stores each word read from or
 * written to that register in Value, so these two fields are the key that ties a reply to an item.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;

namespace TalvilioDBase
{
	/// <summary>
	/// One register of one instrument, as a data service loads it from its register table.
	/// </summary>
	public partial class ItemCommonInfo : ObservableObject
	{
		[ObservableProperty] private ushort instrument;
		/// <summary>
		/// Four hex digits and a trailing H, as "0200H"; only the first four characters go into a
		/// request.
		/// </summary>
		[ObservableProperty] private string address = string.Empty;
		[ObservableProperty] private string name = string.Empty;
		[ObservableProperty] private bool visible;
		[ObservableProperty] private ushort groupNumber;
		[ObservableProperty] private ushort branchNumber;
		[ObservableProperty] private ushort rowNumber;
		[ObservableProperty] private ushort collumNumber;
		[ObservableProperty] private int readWriteProperty;
		/// <summary>
		/// Type 7 takes two registers as one 32-bit value, high word first; 2 and 8 are stored
		/// unsigned, any other as a signed 16-bit value.
		/// </summary>
		[ObservableProperty] private ushort valueType;
		[ObservableProperty] private long minValue;
		[ObservableProperty] private long maxValue;
		[ObservableProperty] private bool enable;
		[ObservableProperty] private long value;
		[ObservableProperty] private long defaultValue;
		[ObservableProperty] private ushort decimalPoint;
		[ObservableProperty] private ObservableCollection<object> itemList = new();
		[ObservableProperty] private string displayValue = string.Empty;
		[ObservableProperty] private string unit = string.Empty;
		[ObservableProperty] private string explanation = string.Empty;
		[ObservableProperty] private int requestToProduct;
		[ObservableProperty] private string strHexValue = string.Empty;
		[ObservableProperty] private ushort dataNo;
	}
}

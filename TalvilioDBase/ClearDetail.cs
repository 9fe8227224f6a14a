namespace TalvilioDBase
{
	/// <summary>
	/// One clear action: the registers and values it writes and the blocks read back after it.
	/// </summary>
	public class ClearDetail
	{
		public ushort Instrument { get; set; }
		public string ClearContent { get; set; } = string.Empty;
		public string ClearNote { get; set; } = string.Empty;
		public List<(string, int, short)> ClearItemsInfo { get; set; } = new();
		public List<(string, ushort, short)> UpdateItems { get; set; } = new();
	}
}

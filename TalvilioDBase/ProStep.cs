namespace TalvilioDBase
{
	/// <summary>
	/// One step of a program chart row: its column title and the register it shows.
	/// </summary>
	public class ProStep
	{
		public string StepName { get; set; } = string.Empty;
		public ItemCommonInfo ItemPara { get; set; }
	}
}

namespace TalvilioDBase
{
	/// <summary>
	/// Model codes of the RI-C□-D (register 0200H), in the order of its ItemList_0200H entries.
	/// </summary>
	public enum ModelCodeType
	{
		_6000,
		_6000UIII,
		_TR200,
		_TR320,
		_TR350,
		_TR550,
	}
}

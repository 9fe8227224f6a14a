namespace TalvilioDBase
{
	/// <summary>
	/// Bits of ItemCommonInfo.RequestToProduct: 0x01 asks for the typed value to be written,
	/// 0x02 asks for it through the ten-key.
	/// </summary>
	public enum RequestToProductFlag
	{
		WriteSegment = 0x01,
		ReadSegment = 0x02,
	}

	/// <summary>
	/// Values of ItemCommonInfo.ValueType.
	/// </summary>
	public enum ItemType
	{
		BitEnumerate = 2,
	}

	/// <summary>
	/// Values of ItemCommonInfo.ReadWriteProperty (RW 0, W 2, PRW 3, PW 5).
	/// </summary>
	public enum RWType
	{
		RW = 0,
		WOnly = 2,
		RWParaErase = 3,
		TrendReport = 5,
	}

	/// <summary>
	/// GroupNumber of the SIF items: the head settings, the remote (monitor) bits, the setting bits.
	/// </summary>
	public enum SifGroupCommonInfo
	{
		HEAD = 0,
		REMOTE = 1,
		SETTING = 2,
	}

	/// <summary>
	/// BranchNumber of the SIF head items.
	/// </summary>
	public enum SifBranchCommonInfo
	{
		ADDR_START = 0,
		REV_WAIT = 1,
		SEND_WAIT = 2,
		MODEL_NUMBER = 3,
	}
}

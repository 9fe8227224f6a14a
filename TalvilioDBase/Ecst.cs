namespace TalvilioDBase
{
	/// <summary>
	/// Result of a check or a communication. Every error is greater than ComNoError.
	/// </summary>
	public enum Ecst
	{
		Normal = 0,
		OK = Normal,
		ComNoError = Normal,
		NG = 1,
		NoResponse,
		CheckSumError,
		FrameError,
		Nak,
	}
}

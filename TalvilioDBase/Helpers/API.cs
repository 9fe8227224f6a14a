/*
 * Text and hex helpers for building and reading frames.
 */
namespace TalvilioDBase.Helpers
{
	/// <summary>
	/// String and hex helpers in the style of Left/Mid/Right: positions are 1-based.
	/// </summary>
	public static class API
	{
		public static string Right(string text, int length)
		{
			return text.Length <= length ? text : text.Substring(text.Length - length);
		}

		public static string Mid(string text, int start, int length)
		{
			// A start past the end gives an empty string, and a length running past the end is
			// cut, so Mid("ABCDEF", 5, 4) gives "EF".
			if (start > text.Length)
			{
				return string.Empty;
			}
			return text.Substring(start - 1, Math.Min(length, text.Length - start + 1));
		}

		public static string LongToHex(long value, int digits)
		{
			// Right keeps only the low digits, so LongToHex(0x12345, 4) gives "2345".
			return Right(value.ToString("X" + digits), digits);
		}

		public static string ConvLongToHex(long value)
		{
			return value.ToString("X");
		}

		public static string ConvShortToHex(short value)
		{
			return value.ToString("X4");
		}

		public static int ConvHexToInt(string hex)
		{
			return Convert.ToInt32(hex, 16);
		}
	}
}

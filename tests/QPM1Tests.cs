namespace Tests
{
	public class QPM1Tests
	{
		[Fact]
		public void VersionIsShownAsMajorDotMinor()
		{
			var programs = new QPM1.Programs();
			Assert.Equal("1.05", programs.MakeVersion(0x0105));
			Assert.Equal("26.12", programs.MakeVersion(0x1A0C));
		}
	}
}

using Belviro;
using Xunit;

// Rules of the small helpers that the screens and services rest on.
public class HelperRulesTests
{
	[Theory]
	[InlineData("2.10", "2.9", true)]      // 10 > 9: numbers, not text
	[InlineData("1.2", "1.2", false)]      // equal is not newer
	[InlineData("1.2.5", "1.2.0", false)]  // only major.minor count
	[InlineData("1", "1.5", false)]        // unequal lengths: only shared positions compared
	[InlineData("1.x", "1.0", false)]      // a bad segment parses as 0
	[InlineData(null, "1.0", false)]       // bad input is never newer
	public void GameVersionComparerNewerRules(string current, string expected, bool newer)
	{
		Assert.Equal(newer, GameVersionComparer.IsCurrentVersionNewer(current, expected));
	}

	[Fact]
	public void TimeStringPadsHoursMinutesSeconds()
	{
		Assert.Equal("01:02:05", StringHelper.GetTimeStringFromSeconds(3725));
		Assert.Equal("25:00:00", StringHelper.GetTimeStringFromSeconds(90000));
	}

	[Fact]
	public void ProfileFormatPicksTheUnitByPowersOf1024()
	{
		Assert.Equal("Watermark(12) = 2KB", ProfileFormatHelper.Format("Watermark", 12, 2048));
		Assert.Equal("Atlas = 3MB", ProfileFormatHelper.Format("Atlas", 3 * 1024 * 1024 + 5));
		Assert.Equal("Empty(0) = 0B", ProfileFormatHelper.Format("Empty", 4, 0));
	}
}

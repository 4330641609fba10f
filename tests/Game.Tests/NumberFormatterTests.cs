using Xunit;

public class NumberFormatterTests
{
    // Leaderboard ranks are shown with an ordinal suffix; 11-13 take "th" whatever the last digit.
    [Fact]
    public void AddOrdinal_follows_the_english_rules()
    {
        Assert.Equal("1st", NumberFormatter.AddOrdinal(1));
        Assert.Equal("22nd", NumberFormatter.AddOrdinal(22));
        Assert.Equal("103rd", NumberFormatter.AddOrdinal(103));
        Assert.Equal("112th", NumberFormatter.AddOrdinal(112));
        Assert.Equal("0", NumberFormatter.AddOrdinal(0));
    }
}

using Xunit;

public class CoreStrUtilTests
{
    // Hero browsing wraps backward with Mod(index - 1, count): index 0 must go to the last hero.
    [Fact]
    public void Mod_takes_the_sign_of_the_divisor()
    {
        Assert.Equal(4, Core.Util.Mod(-1, 5));
        Assert.Equal(0, Core.Util.Mod(5, 5));
        Assert.Equal(2, Core.Util.Mod(7, 5));
        Assert.Equal(-10f, Core.Util.Mod(-370f, -360f));
    }

    // Debug reports are collected with Add/AddLine and handed over once by Finish.
    [Fact]
    public void Finish_returns_what_was_added_and_starts_over()
    {
        Core.Str.Finish();
        Core.Str.AddLine("a: ", 1);
        Core.Str.Add("b");
        Assert.Equal("a: 1\nb", Core.Str.Finish());
        Assert.Equal(string.Empty, Core.Str.Finish());
    }
}

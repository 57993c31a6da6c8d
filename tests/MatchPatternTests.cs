using System.Runtime.InteropServices;
using Xunit;

public unsafe class MatchPatternTests
{
    private static bool Matches(string text, string pattern, int caseSensitive = 1)
    {
        nint s = Marshal.StringToHGlobalAnsi(text), p = Marshal.StringToHGlobalAnsi(pattern);
        try
        {
            return Module1.MatchPattern((sbyte*)s, (sbyte*)p, caseSensitive) != 0;
        }
        finally
        {
            Marshal.FreeHGlobal(s);
            Marshal.FreeHGlobal(p);
        }
    }

    [Fact]
    public void WildcardsSetsRangesAndCaseFolding()
    {
        Assert.True(Matches("Node12.Value", "Node##.*"));
        Assert.False(Matches("NodeA2.Value", "Node##.*"));
        Assert.True(Matches("abc", "a?c"));
        Assert.False(Matches("ab", "a?c"));
        Assert.True(Matches("ab", "ab*"));
        Assert.True(Matches("b", "[a-c]"));
        Assert.False(Matches("d", "[a-c]"));
        Assert.True(Matches("d", "[!a-c]"));
        Assert.False(Matches("b", "[!a-c]"));
        Assert.True(Matches("abc", "A?C", 0));
        Assert.False(Matches("abc", "A?C", 1));
    }

    [Fact]
    public void DashThatEndsASetFailsTheMatch()
    {
        Assert.False(Matches("-", "[a-]"));
        Assert.False(Matches("-", "[!a-]"));
    }
}

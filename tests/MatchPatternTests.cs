/*
 * Tests MatchPattern over NUL-terminated ANSI strings. ? matches one character, * any run and # a
 * digit, and [...] sets take ranges and ! negation. A case flag of 0 makes the comparison ignore
 * case.
 */
using System.Runtime.InteropServices;
using Xunit;

public unsafe class MatchPatternTests
{
    private static bool Matches(string text, string pattern, int caseSensitive = 1)
    {
        // Both strings are copied into unmanaged ANSI memory, and finally frees them even if the
        // call throws.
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
        // A set ending in a dash makes the match fail, negated or not.
        Assert.False(Matches("-", "[a-]"));
        Assert.False(Matches("-", "[!a-]"));
    }

    [Fact]
    public void SetCutOffByTheEndOfThePatternStopsAtTheEnd()
    {
        // Each pattern's NUL is followed by more bytes, as in a larger buffer; none of them is read.
        fixed (byte* hit = "a\0"u8, miss = "c\0"u8, set = "[ab\0x\0"u8, negated = "[!ab\0x\0"u8)
        {
            // The set runs into the pattern's NUL before any closing bracket. All three calls
            // return 1, for 'a' and 'c' alike and even with negation, and the bytes after the NUL
            // are not read.
            Assert.Equal(1, Module1.MatchPattern((sbyte*)hit, (sbyte*)set, 1));
            Assert.Equal(1, Module1.MatchPattern((sbyte*)miss, (sbyte*)set, 1));
            Assert.Equal(1, Module1.MatchPattern((sbyte*)miss, (sbyte*)negated, 1));
        }
    }
}

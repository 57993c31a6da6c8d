using System.Text;
using Xunit;

public unsafe class StringTests
{
    [Fact]
    public void AnsiToWideReadsBackFromInlineAndHeapBuffers()
    {
        ATL.fk shortName = default, longName = default;
        fixed (byte* text = "Node1.Value"u8)
        {
            Module1.bmu(&shortName, (sbyte*)text, 0u);
        }
        Assert.Equal("Node1.Value", new string(Module1.bml(&shortName)));
        Module1.bmk(&shortName);

        string name = new string('x', 200) + "\u00e9";
        fixed (byte* text = Encoding.UTF8.GetBytes(name + "\0"))
        {
            Module1.bmu(&longName, (sbyte*)text, 0u);
        }
        Assert.Equal(name, new string(Module1.bml(&longName)));
        Module1.bmk(&longName);
    }
}

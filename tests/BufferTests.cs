using Xunit;

public unsafe class BufferTests
{
    [Fact]
    public void TempBuffersAreInlineUpToTheirLimitAndOnTheHeapBeyond()
    {
        ATL.ib chars1024 = default;
        sbyte* inline1024 = Module1.TempCharBuffer1024Allocate(&chars1024, 1024u);
        inline1024[1023] = 1;
        Assert.True(inline1024 == (byte*)&chars1024 + sizeof(void*));
        Module1.TempCharBuffer1024Release(&chars1024);
        Assert.True(Module1.TempCharBuffer1024Allocate(&chars1024, 1025u) != (byte*)&chars1024 + sizeof(void*));
        Module1.TempCharBuffer1024Release(&chars1024);

        ATL.ie chars256 = default;
        Assert.True(Module1.TempCharBuffer256Allocate(&chars256, 256u) == (byte*)&chars256 + sizeof(void*));
        Module1.TempCharBuffer256Release(&chars256);
        Assert.True(Module1.TempCharBuffer256Allocate(&chars256, 257u) != (byte*)&chars256 + sizeof(void*));
        Module1.TempCharBuffer256Release(&chars256);

        ATL.ig bytes256 = default;
        Assert.True(Module1.TempByteBuffer256Allocate(&bytes256, 256u) == (byte*)&bytes256 + sizeof(void*));
        Module1.TempByteBuffer256Release(&bytes256);
        Assert.True(Module1.TempByteBuffer256Allocate(&bytes256, 257u) != (byte*)&bytes256 + sizeof(void*));
        Module1.TempByteBuffer256Release(&bytes256);
    }
}

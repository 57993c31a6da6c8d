/*
 * Checks buffer helpers that report failure as E_INVALIDARG, either as a returned HRESULT or as a
 * COMException. The temp buffers keep their inline storage one pointer into the struct, and the
 * safe-alloca allocator links its blocks into a chain. Also covered are checked copies and checked
 * 32-bit arithmetic.
 */
using System.Runtime.InteropServices;
using Xunit;

public unsafe class BufferTests
{
    [Fact]
    public void TempBuffersAreInlineUpToTheirLimitAndOnTheHeapBeyond()
    {
        ATL.TempCharBuffer1024 chars1024 = default;
        // A request up to the capacity (1024 here) returns the inline area just after the leading
        // pointer, and writing byte 1023 shows the whole range is usable. One byte more returns a
        // different block. Release runs before each reuse of the same buffer.
        sbyte* inline1024 = Module1.TempCharBuffer1024Allocate(&chars1024, 1024u);
        inline1024[1023] = 1;
        Assert.True(inline1024 == (byte*)&chars1024 + sizeof(void*));
        Module1.TempCharBuffer1024Release(&chars1024);
        Assert.True(Module1.TempCharBuffer1024Allocate(&chars1024, 1025u) != (byte*)&chars1024 + sizeof(void*));
        Module1.TempCharBuffer1024Release(&chars1024);

        ATL.TempCharBuffer256 chars256 = default;
        Assert.True(Module1.TempCharBuffer256Allocate(&chars256, 256u) == (byte*)&chars256 + sizeof(void*));
        Module1.TempCharBuffer256Release(&chars256);
        Assert.True(Module1.TempCharBuffer256Allocate(&chars256, 257u) != (byte*)&chars256 + sizeof(void*));
        Module1.TempCharBuffer256Release(&chars256);

        ATL.TempByteBuffer256 bytes256 = default;
        Assert.True(Module1.TempByteBuffer256Allocate(&bytes256, 256u) == (byte*)&bytes256 + sizeof(void*));
        Module1.TempByteBuffer256Release(&bytes256);
        Assert.True(Module1.TempByteBuffer256Allocate(&bytes256, 257u) != (byte*)&bytes256 + sizeof(void*));
        Module1.TempByteBuffer256Release(&bytes256);
    }

    [Fact]
    public void SafeAllocaLinksEachBlockAndRejectsSizesThatWrap()
    {
        // The manager's first field points at the newest block's 8-byte header, which sits just
        // before the returned pointer. Each header links to the previous header, so after two
        // calls the chain is manager → second − 8 → first − 8.
        var allocator = stackalloc ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager[1];
        byte* first = (byte*)Module1.SafeAllocaAllocate(allocator, 16u);
        byte* second = (byte*)Module1.SafeAllocaAllocate(allocator, 16u);
        Assert.True(*(byte**)allocator == second - 8 && *(byte**)(second - 8) == first - 8);
        // 0xFFFFFFF8 plus the 8-byte header wraps a 32-bit size, so the call throws a COMException
        // carrying E_INVALIDARG instead of allocating.
        var error = Assert.Throws<COMException>(() => Module1.SafeAllocaAllocate(allocator, 0xFFFFFFF8u));
        Assert.Equal(unchecked((int)0x80070057), error.HResult);
    }

    [Fact]
    public void CheckedOperationsTurnErrorsIntoHResults()
    {
        byte* target = stackalloc byte[4];
        fixed (byte* text = "abcdef"u8)
        {
            byte* source = text;
            Module1.CheckedMemcpy(target, 4u, source, 4u);
            Assert.Equal((byte)'d', target[3]);
            // A 4-byte copy into a 2-byte destination throws instead of truncating.
            Assert.Equal(unchecked((int)0x80070057), Assert.Throws<COMException>(() => Module1.CheckedMemcpy(target, 2u, source, 4u)).HResult);

            // Copying 3 bytes into a 4-byte target overwrites the earlier 'd' with a terminator,
            // so the target reads "abc". Asking for 6 bytes into 4 throws.
            Assert.Equal(0, Module1.CheckedMbsnbcpy((sbyte*)target, 4u, (sbyte*)source, 3u));
            Assert.Equal("abc", new string((sbyte*)target));
            Assert.Equal(unchecked((int)0x80070057), Assert.Throws<COMException>(() => Module1.CheckedMbsnbcpy((sbyte*)target, 4u, (sbyte*)source, 6u)).HResult);
        }

        int product;
        // −65536 × 32768 = −2^31 fits exactly in an int. 65536 × 65536 = 2^32 does not fit and
        // returns E_INVALIDARG.
        Assert.Equal(0, Module1.MultiplyInt32Checked(&product, -65536, 32768));
        Assert.Equal(int.MinValue, product);
        Assert.Equal(unchecked((int)0x80070057), Module1.MultiplyInt32Checked(&product, 65536, 65536));

        uint sum = 7u;
        // On overflow the output keeps its old value, 7.
        Assert.Equal(unchecked((int)0x80070057), Module1.AddUInt32Checked(&sum, uint.MaxValue, 1u));
        Assert.Equal(7u, sum);
        Assert.Equal(0, Module1.AddUInt32Checked(&sum, 1u, 2u));
        Assert.Equal(3u, sum);

        // 0x10000 × 0x10000 overflows 32 bits, so the call returns null without allocating, while
        // 4 × 4 succeeds.
        Assert.True(Module1.TaskMemRecalloc(null, 0x10000u, 0x10000u) == null);
        Assert.True(Module1.TaskMemRecalloc(null, 4u, 4u) != null);
    }
}

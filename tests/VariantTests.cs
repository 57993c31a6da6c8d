/*
 * Checks CComVariant helpers by writing and reading the variant's type tag (its first ushort) and
 * payload (at byte offset 8) directly through pointers.
 */
using System.Runtime.InteropServices;
using Xunit;

public unsafe class VariantTests
{
    [Fact]
    public void VariantsInitCopyAndClear()
    {
        ATL.CComVariant number = default, text = default, copy = default;
        *(ushort*)&number = 3;
        // Init resets the preset tag 3 to 0 and returns the same pointer.
        Assert.True(Module1.ComVariantInit(&number) == &number);
        Assert.Equal(0, *(ushort*)&number);
        Module1.ComVariantInit(&number, 2.5, 5);
        Assert.Equal((5, 2.5), (*(ushort*)&number, *(double*)((byte*)&number + 8)));

        *(ushort*)&text = 8;
        *(nint*)((byte*)&text + 8) = Marshal.StringToBSTR("Node1");
        Assert.True(Module1.ComVariantAssign(&copy, &text) == &copy);
        Assert.Equal(8, *(ushort*)&copy);
        // The pointers differ, so assign gives the copy its own string rather than sharing the
        // source's.
        Assert.NotEqual(*(nint*)((byte*)&text + 8), *(nint*)((byte*)&copy + 8));
        Assert.Equal("Node1", Marshal.PtrToStringBSTR(*(nint*)((byte*)&copy + 8)));

        Assert.Equal(0, Module1.ComVariantCopy(&copy, (tagVARIANT*)&number));
        Assert.Equal((5, 2.5), (*(ushort*)&copy, *(double*)((byte*)&copy + 8)));
        // Destroy leaves the tag at 0.
        Module1.DestroyComVariant(&text);
        Assert.Equal(0, *(ushort*)&text);
    }
}

/*
 * Checks CANopen data objects through fields written and read at fixed byte offsets. It covers
 * analog limits and the flag saying they were set, two status bytes, matching by COB-ID, and
 * interval values copied into a CComVariant and cleared by the destructors.
 */
using System.Runtime.InteropServices;
using Xunit;

public unsafe class DataTests
{
    [Fact]
    public void LimitsReadZeroUntilSet()
    {
        CCanOpenData data = default;
        float low, high;
        // A default object reports limits 0 and 0 and no limits set. AnalDataSetLimits on the same
        // memory sets both limits and the flag.
        Module1.CanOpenDataGetLimits(&data, &low, &high);
        Assert.Equal((0f, 0f), (low, high));
        Assert.Equal(0, Module1.CanOpenDataHasLimits(&data));

        Module1.AnalDataSetLimits((COPCAnalData*)&data, -5.5f, 99.5f);
        Module1.CanOpenDataGetLimits(&data, &low, &high);
        Assert.Equal((-5.5f, 99.5f), (low, high));
        Assert.Equal(1, Module1.CanOpenDataHasLimits(&data));
    }

    [Fact]
    public void StatusFlagsAndCobId()
    {
        CCanOpen401Data data = default;
        // The two calls set bytes 36 and 44 to 1.
        Module1.bpu((CCanOpenData*)&data, true);
        Module1.bpv((CCanOpenData*)&data, true);
        Assert.Equal((1, 1), (*((byte*)&data + 36), *((byte*)&data + 44)));

        *(short*)((byte*)&data + 120) = 0x181;
        Assert.True(Module1.Canopen401DataHandles(&data, 0x181, null));
        Assert.False(Module1.Canopen401DataHandles(&data, 0x182, null));
        Assert.Equal(0x181, Module1.Canopen401DataGetCob(&data));
    }

    [Fact]
    public void IntervalsCopyTheirValueAndDestructorsClearIt()
    {
        CCanOpenNodeGuardInterval guard = default;
        *(ushort*)((byte*)&guard + 88) = 8;
        *(nint*)((byte*)&guard + 96) = Marshal.StringToBSTR("1000 ms");
        ATL.CComVariant copy = default;
        Module1.NodeGuardIntervalGetValue(&guard, &copy, null);
        Assert.Equal(8, *(ushort*)&copy);
        Assert.NotEqual(*(nint*)((byte*)&guard + 96), *(nint*)((byte*)&copy + 8));
        Assert.Equal("1000 ms", Marshal.PtrToStringBSTR(*(nint*)((byte*)&copy + 8)));

        CCanOpenSYNCInterval sync = default;
        *(ushort*)((byte*)&sync + 88) = 3;
        *(int*)((byte*)&sync + 96) = 250;
        Module1.SyncIntervalGetValue(&sync, &copy, null);
        Assert.Equal((3, 250), (*(ushort*)&copy, *(int*)((byte*)&copy + 8)));

        // Both destructors clear the variant, so vt reads 0 afterwards. Destroy404Data is applied
        // to the SYNC interval's memory.
        Module1.DestroyNodeGuardInterval(&guard);
        Assert.Equal(0, *(ushort*)((byte*)&guard + 88));
        Module1.Destroy404Data((CCanOpen404Data*)&sync);
        Assert.Equal(0, *(ushort*)((byte*)&sync + 88));
    }
}

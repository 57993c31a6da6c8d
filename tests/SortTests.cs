/*
 * Tests sort helpers over arrays of unmanaged UTF-16 string pointers, which Names builds and Read
 * reads back. It covers heap building and heap sorting, rotate, fill, forward and backward copy,
 * pivot selection by median of three or nine, and the OleStrLessThan order the sorts use.
 */
using System.Runtime.InteropServices;
using Xunit;

public unsafe class SortTests
{
    /// <summary>
    /// Each slot points to its own HGlobal copy. The helpers move pointers, not characters.
    /// </summary>
    private static char** Names(params string[] names)
    {
        var array = (char**)NativeMemory.Alloc((nuint)(names.Length * sizeof(char*)));
        for (int i = 0; i < names.Length; i++)
        {
            array[i] = (char*)Marshal.StringToHGlobalUni(names[i]);
        }
        return array;
    }

    private static string[] Read(char** array, int count)
    {
        var names = new string[count];
        for (int i = 0; i < count; i++)
        {
            names[i] = new string(array[i]);
        }
        return names;
    }

    [Fact]
    public void HeapSortOrdersNames()
    {
        char** names = Names("Node3", "Node1", "Emcy", "Node10", "Boot");
        Module1.MakeHeap(names, names + 5, default, null, null);
        Module1.SortHeap(names, names + 5, default);
        // Ordinal order puts "Node1" before "Node10" before "Node3": characters are compared one
        // by one, and a prefix sorts first.
        Assert.Equal(new[] { "Boot", "Emcy", "Node1", "Node10", "Node3" }, Read(names, 5));
    }

    [Fact]
    public void RotateMovesMidToFront()
    {
        char** names = Names("a", "b", "c", "d", "e", "f");
        // Rotating at index 4 brings the last two elements to the front and shifts the other four
        // right in order.
        Module1.Rotate(names, names + 4, names + 6, null, null);
        Assert.Equal(new[] { "e", "f", "a", "b", "c", "d" }, Read(names, 6));
    }

    [Fact]
    public void FillWritesEveryPointerSlot()
    {
        char** names = Names("a", "b", "c", "d");
        char* value = names[3];
        // Filling 3 slots returns the end pointer names + 3. Slot 3 already held "d", so all four
        // read "d".
        Assert.True(Module1.FillPointers(null, names, 3u, &value) == names + 3);
        Assert.Equal(new[] { "d", "d", "d", "d" }, Read(names, 4));
    }

    [Fact]
    public void LessThanIsOrdinalWithPrefixesFirst()
    {
        LPOLESTRLessThan less = default;
        fixed (char* a = "Node1", b = "Node2", prefix = "Node")
        {
            // "Node" < "Node1" because the shorter string ends first, and equal strings are not
            // less.
            Assert.True(Module1.OleStrLessThan(&less, a, b));
            Assert.False(Module1.OleStrLessThan(&less, b, a));
            Assert.True(Module1.OleStrLessThan(&less, prefix, a));
            Assert.False(Module1.OleStrLessThan(&less, a, prefix));
            Assert.False(Module1.OleStrLessThan(&less, a, a));
        }
    }

    [Fact]
    public void PivotIsTheMedianOfThreeOrOfNine()
    {
        char** three = Names("c", "a", "b");
        // Median of three sorts the three slots in place.
        Module1.MedianPivot(three, three + 1, three + 2, default);
        Assert.Equal(new[] { "a", "b", "c" }, Read(three, 3));

        // With 42 elements the pivot takes the median of nine at step 5: triples 0, 5, 10 / 16,
        // 21, 26 / 31, 36, 41 give medians c, y and d. Their median, d, lands in slot 21.
        var names = new string[42];
        System.Array.Fill(names, "m");
        (names[0], names[5], names[10]) = ("a", "q", "c");
        (names[16], names[21], names[26]) = ("z", "y", "x");
        (names[31], names[36], names[41]) = ("d", "f", "b");
        char** many = Names(names);
        Module1.MedianPivot(many, many + 21, many + 41, default);
        Assert.Equal("d", new string(many[21]));
    }

    [Fact]
    public void CopiesForwardAndBackward()
    {
        char** names = Names("a", "b", "c", "d", "e");
        // The source [0, 2) overlaps the destination [1, 3). The result a, a, b shows each source
        // element is read before it is overwritten, and the return is the destination end.
        Assert.True(Module1.CopyForward(null, names, names + 2, names + 1) == names + 3);
        Assert.Equal(new[] { "a", "a", "b", "d", "e" }, Read(names, 5));
        // Copies b and d from [2, 4) into slots 3 and 4, ending at names + 5, and returns the
        // destination start, names + 3.
        Assert.True(Module1.CopyBackward(names + 2, names + 4, names + 5) == names + 3);
        Assert.Equal(new[] { "a", "a", "b", "b", "d" }, Read(names, 5));
    }
}

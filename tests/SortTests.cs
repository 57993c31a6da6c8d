using System.Runtime.InteropServices;
using Xunit;

public unsafe class SortTests
{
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
        Module1.bol(names, names + 5, default, null, null);
        Module1.bom(names, names + 5, default);
        Assert.Equal(new[] { "Boot", "Emcy", "Node1", "Node10", "Node3" }, Read(names, 5));
    }

    [Fact]
    public void RotateMovesMidToFront()
    {
        char** names = Names("a", "b", "c", "d", "e", "f");
        Module1.boq(names, names + 4, names + 6, null, null);
        Assert.Equal(new[] { "e", "f", "a", "b", "c", "d" }, Read(names, 6));
    }

    [Fact]
    public void FillWritesEveryPointerSlot()
    {
        char** names = Names("a", "b", "c", "d");
        char* value = names[3];
        Assert.True(Module1.bnb(null, names, 3u, &value) == names + 3);
        Assert.Equal(new[] { "d", "d", "d", "d" }, Read(names, 4));
    }
}

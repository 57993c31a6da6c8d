using Xunit;

public unsafe class RegistrarTests
{
    [Fact]
    public void ReplacementMapGrowsAndClears()
    {
        ATL.CRegObject registrar = default;
        var map = (ATL.hw*)((byte*)&registrar + 4);
        Module1.InitializeCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)&registrar + 4 + 3 * sizeof(void*)));
        var keys = new sbyte*[3];
        var values = new char*[3];
        for (int i = 0; i < 3; i++)
        {
            fixed (char* key = "Key" + i, value = "Value" + i)
            {
                keys[i] = (sbyte*)Module1.StrDupA(key);
                values[i] = Module1.StrDupA(value);
            }
            sbyte* keyToAdd = keys[i];
            char* valueToAdd = values[i];
            Assert.Equal(1, Module1.SimpleMapAdd(map, &keyToAdd, &valueToAdd));
        }
        Assert.Equal(3, *(int*)((byte*)map + 2 * sizeof(void*)));
        for (int i = 0; i < 3; i++)
        {
            Assert.True((*(sbyte***)map)[i] == keys[i]);
            Assert.Equal("Value" + i, new string((*(char***)((byte*)map + sizeof(void*)))[i]));
        }

        Assert.Equal(0, Module1.RegObjectClearReplacements(&registrar));
        Assert.Equal(0, *(int*)((byte*)map + 2 * sizeof(void*)));
        Assert.True(*(void**)map == null && *(void**)((byte*)map + sizeof(void*)) == null);
    }
}

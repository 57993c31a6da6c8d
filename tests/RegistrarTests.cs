/*
 * Checks registrar helpers: the replacement map inside a CRegObject, the parse buffer, hex-digit
 * and character-search routines, the registrar object's COM methods, static resource updates, and
 * CRegKey writes, which Module1.RegistryValues records by handle and value name.
 */
using System.Runtime.InteropServices;
using Xunit;

public unsafe class RegistrarTests
{
    [Fact]
    public void ReplacementMapGrowsAndClears()
    {
        ATL.CRegObject registrar = default;
        // The map starts at offset 4 as a keys array, a values array and a count. The registrar's
        // critical section follows three pointers later and is initialized before any map call.
        var map = (ATL.CSimpleMap*)((byte*)&registrar + 4);
        Module1.InitializeCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)&registrar + 4 + 3 * sizeof(void*)));
        var keys = new sbyte*[3];
        var values = new char*[3];
        for (int i = 0; i < 3; i++)
        {
            fixed (char* key = "Key" + i, value = "Value" + i)
            {
                // Each key and value is duplicated and the pointer kept, so the map's arrays can
                // be checked by pointer identity.
                keys[i] = (sbyte*)Module1.StrDupA(key);
                values[i] = Module1.StrDupA(value);
            }
            sbyte* keyToAdd = keys[i];
            char* valueToAdd = values[i];
            // Add returns 1 and appends, so slot i holds the i-th key pointer itself and a value
            // with the same text.
            Assert.Equal(1, Module1.SimpleMapAdd(map, &keyToAdd, &valueToAdd));
        }
        Assert.Equal(3, *(int*)((byte*)map + 2 * sizeof(void*)));
        for (int i = 0; i < 3; i++)
        {
            Assert.True((*(sbyte***)map)[i] == keys[i]);
            Assert.Equal("Value" + i, new string((*(char***)((byte*)map + sizeof(void*)))[i]));
        }

        // Clearing returns S_OK, sets the count to 0 and nulls both arrays.
        Assert.Equal(0, Module1.RegObjectClearReplacements(&registrar));
        Assert.Equal(0, *(int*)((byte*)map + 2 * sizeof(void*)));
        Assert.True(*(void**)map == null && *(void**)((byte*)map + sizeof(void*)) == null);
    }

    [Fact]
    public void ParseBufferHexDigitsAndCharacterSearch()
    {
        ATL.CRegParser.CParseBuffer buffer = default;
        // With 10 the buffer starts at length 0 and capacity 1000, holding an empty string, and
        // ParseBufferFree releases it.
        Module1.ParseBufferInit(&buffer, 10);
        Assert.Equal((0, 1000), (*(int*)&buffer, *(int*)((byte*)&buffer + 4)));
        Assert.Equal(0, **(sbyte**)((byte*)&buffer + 8));
        Module1.ParseBufferFree(&buffer);

        // Hex digits of either case map to 0–15, and the non-hex 'g' maps to 0.
        Assert.Equal((7, 11, 15, 0), (Module1.HexDigitValue((sbyte)'7'), Module1.HexDigitValue((sbyte)'b'), Module1.HexDigitValue((sbyte)'F'), Module1.HexDigitValue((sbyte)'g')));

        fixed (byte* script = "HKCR {x}"u8, separators = "-/"u8, option = "x -Embedding"u8)
        {
            // Each search returns a pointer to the first hit or null. FindOneOf stops at the '-'
            // at index 3 of "x -Embedding".
            Assert.True(Module1.FindCharA((sbyte*)script, (sbyte)'{') == script + 5);
            Assert.True(Module1.FindCharA((sbyte*)script, (sbyte)'#') == null);
            Assert.True(Module1.FindOneOf((sbyte*)option, (sbyte*)separators) == option + 3);
            Assert.True(Module1.FindOneOf((sbyte*)script, (sbyte*)separators) == null);
        }
    }

    [Fact]
    public void RegistrarObjectIsNotCountedAndStaticUpdatesFail()
    {
        ATL.CRegObject registrar = default;
        void* unknown;
        // QueryInterface returns E_NOTIMPL, AddRef returns 1 and Release returns 0.
        Assert.Equal(unchecked((int)0x80004001), Module1.RegObjectQueryInterface(&registrar, null, &unknown));
        Assert.Equal((1u, 0u), (Module1.RegObjectAddRef(&registrar), Module1.RegObjectRelease(&registrar)));
        // Both the name and the numeric resource overloads return E_FAIL when the module is null.
        Assert.Equal(unchecked((int)0x80004005), Module1.ModuleUpdateRegistryFromResourceStatic(null, (sbyte*)null, 1, null));
        Assert.Equal(unchecked((int)0x80004005), Module1.ModuleUpdateRegistryFromResourceStatic(null, 101u, 1, null));
    }

    [Fact]
    public void RegistryKeyWritesStringsAndClosesOnce()
    {
        HKEY__ handle;
        var key = stackalloc ATL.CRegKey[1];
        *(HKEY__**)key = &handle;
        fixed (byte* appId = "AppID"u8, value = "abc"u8, paths = "a\0b\0\0"u8, list = "Paths"u8)
        {
            sbyte* name = (sbyte*)appId;
            // "abc" is stored as type 1 (REG_SZ) with its terminator, 4 bytes. The
            // double-terminated list is stored as type 7 (REG_MULTI_SZ), 5 bytes. A null value
            // throws a COMException with E_FAIL.
            Assert.Equal(0, Module1.RegKeySetStringValue(key, name, (sbyte*)value, 1u));
            Assert.Equal(0, Module1.RegKeySetMultiStringValue(key, (sbyte*)list, (sbyte*)paths));
            Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => Module1.RegKeySetStringValue(key, name, null, 1u)).HResult);
            Assert.Equal(unchecked((int)0x80004005), Assert.Throws<COMException>(() => Module1.RegKeySetMultiStringValue(key, name, null)).HResult);
        }
        var (type, data) = Module1.RegistryValues[((nint)(&handle), "AppID")];
        Assert.Equal((1u, 4), (type, data.Length));
        (type, data) = Module1.RegistryValues[((nint)(&handle), "Paths")];
        Assert.Equal((7u, 5), (type, data.Length));

        // Close nulls the handle, and a second close still returns 0. RegKeyDestroy also leaves
        // the handle null.
        Assert.Equal(0, Module1.RegKeyClose(key));
        Assert.True(*(HKEY__**)key == null);
        Assert.Equal(0, Module1.RegKeyClose(key));
        *(HKEY__**)key = &handle;
        Module1.RegKeyDestroy(key);
        Assert.True(*(HKEY__**)key == null);
    }
}

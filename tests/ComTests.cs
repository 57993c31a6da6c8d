/*
 * Builds COM module, enumerator and object structures in place through raw offsets. It checks
 * class-object registration over an object-map pointer range, Skip and Reset on the connection
 * enumerators, reference counts, the class-factory creator and GUID comparison. Registrations are
 * observed in Module1's shared call log, which StartTests also reads, so both classes sit in the
 * same test collection and don't run in parallel.
 */
using System;
using Xunit;

[Collection("StandInCalls")]
public unsafe class ComTests
{
    [Fact]
    public void RegisterClassObjectsSkipsNullEntriesAndStopsAtTheFirstFailure()
    {
        // The object map is a begin/end range of entry pointers stored at pointer slots 2 and 3 of
        // the module. The null middle entry must be skipped.
        ATL._ATL_OBJMAP_ENTRY30 first = default, second = default;
        var entries = stackalloc ATL._ATL_OBJMAP_ENTRY30*[] { &first, null, &second };
        ATL._ATL_COM_MODULE70 module = default;
        *(void**)((byte*)&module + 2 * sizeof(void*)) = entries;
        *(void**)((byte*)&module + 3 * sizeof(void*)) = entries + 3;

        // With flags 4 and 1 both entries register and the call returns S_OK.
        Assert.Equal(0, Module1.RegisterClassObjects(&module, 4u, 1u));
        Assert.Contains($"ObjMapEntryRegisterClassObject {(nint)(&first)} 4 1", Module1.StandInCalls);
        Assert.Contains($"ObjMapEntryRegisterClassObject {(nint)(&second)} 4 1", Module1.StandInCalls);

        // With 0 as the first flag the first registration returns E_INVALIDARG, and the loop stops
        // there, so the second entry is never called with 0.
        Assert.Equal(unchecked((int)0x80070057), Module1.RegisterClassObjects(&module, 0u, 1u));
        Assert.Contains($"ObjMapEntryRegisterClassObject {(nint)(&first)} 0 1", Module1.StandInCalls);
        Assert.DoesNotContain($"ObjMapEntryRegisterClassObject {(nint)(&second)} 0 1", Module1.StandInCalls);

        *(void**)((byte*)&module + 3 * sizeof(void*)) = entries;
        // An empty range, with end equal to begin, returns 1 (S_FALSE). A null module returns
        // E_INVALIDARG.
        Assert.Equal(1, Module1.RegisterClassObjects(&module, 4u, 1u));
        Assert.Equal(unchecked((int)0x80070057), Module1.RegisterClassObjects(null, 4u, 1u));
    }

    [Fact]
    public void EnumeratorsSkipWithinTheirElementsAndReset()
    {
        // Connection elements are two pointers wide. Begin, end and the current position sit at
        // pointer slots 2, 3 and 4.
        byte* elements = stackalloc byte[3 * 2 * sizeof(void*)];
        ATL.ax connections = default;
        *(byte**)((byte*)&connections + 2 * sizeof(void*)) = elements;
        *(byte**)((byte*)&connections + 3 * sizeof(void*)) = elements + 3 * 2 * sizeof(void*);
        Module1.EnumConnectionsReset(&connections);
        // Skipping 2 of 3 advances current by two elements and returns S_OK. Skipping 5 stops at
        // end and returns S_FALSE, and a count of 0 returns E_INVALIDARG.
        Assert.Equal(0, Module1.EnumConnectionsSkip(&connections, 2u));
        Assert.True(*(byte**)((byte*)&connections + 4 * sizeof(void*)) == elements + 2 * 2 * sizeof(void*));
        Assert.Equal(1, Module1.EnumConnectionsSkip(&connections, 5u));
        Assert.True(*(byte**)((byte*)&connections + 4 * sizeof(void*)) == elements + 3 * 2 * sizeof(void*));
        Assert.Equal(unchecked((int)0x80070057), Module1.EnumConnectionsSkip(&connections, 0u));

        // Connection-point elements are one pointer wide, so three elements end 3 pointers in. The
        // second skip of 2 finds one left, stops at end and returns S_FALSE. Reset returns current
        // to begin.
        ATL.dh points = default;
        *(byte**)((byte*)&points + 2 * sizeof(void*)) = elements;
        *(byte**)((byte*)&points + 3 * sizeof(void*)) = elements + 3 * sizeof(void*);
        Module1.EnumConnectionPointsReset(&points);
        Assert.Equal(0, Module1.EnumConnectionPointsSkip(&points, 2u));
        Assert.Equal(1, Module1.EnumConnectionPointsSkip(&points, 2u));
        Assert.True(*(byte**)((byte*)&points + 4 * sizeof(void*)) == elements + 3 * sizeof(void*));
        Assert.Equal(unchecked((int)0x80070057), Module1.EnumConnectionPointsSkip(&points, 0u));
        Module1.EnumConnectionPointsReset(&points);
        Assert.True(*(byte**)((byte*)&points + 4 * sizeof(void*)) == elements);
    }

    [Fact]
    public void ObjectsCountReferencesAndAreFreedAtZero()
    {
        // The count starts at 0 in calloc'ed memory. AddRef returns 1 then 2, and Release returns
        // 1 then 0.
        var server = (ATL.hb*)Module1.calloc(1u, (uint)sizeof(ATL.hb));
        Assert.Equal((1u, 2u), (Module1.ObjectAddRef(server), Module1.ObjectAddRef(server)));
        Assert.Equal((1u, 0u), (Module1.ObjectRelease(server), Module1.ObjectRelease(server)));

        // All six calls share one zeroed 56-byte block, so each result depends on the counts
        // earlier calls left at the same offsets. The sequence 1, 1, 2, 1, 2, 3 changes if the
        // order of calls or the layouts change.
        byte* counts = stackalloc byte[56];
        Assert.Equal(1u, Module1.ComObjectAddRef((ATL.hc*)counts));
        Assert.Equal(1u, Module1.CachedObjectAddRef((ATL.hd*)counts));
        Assert.Equal(2u, Module1.bmg((ATL.fj*)counts));
        Assert.Equal(1u, Module1.EnumConnectionsAddRef((ATL.av*)counts));
        Assert.Equal(2u, Module1.EnumConnectionPointsAddRef((ATL.az*)counts));
        Assert.Equal(3u, Module1.blz((ATL.ey*)counts));
    }

    [Fact]
    public void CreatorPicksByOuterUnknownAndGuidsCompare()
    {
        Guid unknown = new("00000000-0000-0000-C000-000000000046"), other = new("00000000-0000-0000-C000-000000000047");
        void* instance = &other;
        // With no outer unknown the creator returns 0x80040111 and nulls the output. Passing an
        // outer unknown is refused with 0x80040110.
        Assert.Equal(unchecked((int)0x80040111), Module1.CreatorCreateInstance(null, (_GUID*)&unknown, &instance));
        Assert.True(instance == null);
        Assert.Equal(unchecked((int)0x80040110), Module1.CreatorCreateInstance(&other, (_GUID*)&unknown, &instance));

        // The first GUID is IID_IUnknown. The other differs only in its last byte, so a comparison
        // that skipped that byte would report them equal.
        Assert.Equal((1, 0), (Module1.InlineIsEqualUnknown((_GUID*)&unknown), Module1.InlineIsEqualUnknown((_GUID*)&other)));
        Guid copy = unknown;
        Assert.Equal((1, 0), (Module1.IsEqualGUID((_GUID*)&unknown, (_GUID*)&copy), Module1.IsEqualGUID((_GUID*)&unknown, (_GUID*)&other)));
        Assert.Equal((1, 0), (Module1.InlineIsEqualGUID((_GUID*)&unknown, (_GUID*)&copy), Module1.InlineIsEqualGUID((_GUID*)&unknown, (_GUID*)&other)));
    }
}

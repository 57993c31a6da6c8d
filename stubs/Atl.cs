// Stand-in for ATL (the Active Template Library): the native layouts of its classes that the module
// reaches, AtlThrow and the replacement map's clearing. The registrar
// (AtlModuleUpdateRegistryFromResource) and the class-object registration
// (ObjMapEntryRegisterClassObject) belong to COM's host and are plain stand-ins: each notes what it
// was asked and succeeds, but for a registration that COM itself refuses.
using System.Runtime.InteropServices;

namespace ATL
{
    // +8 lock count.
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CAtlModule { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct CComModule { }

    // A VARIANT: +0 VARTYPE, +8 value.
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CComVariant { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CComCriticalSection { }
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CComAutoCriticalSection { }

    // +24 the flag byte set while the critical section lives.
    [StructLayout(LayoutKind.Sequential, Size = 25)] internal struct CComAutoDeleteCriticalSection { }

    // The replacement map (CSimpleMap): keys from NewArray, values from NewArray.
    [StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CExpansionVector { }

    // +0 HKEY.
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CRegKey { }

    // +4 CExpansionVector, +28 critical section.
    [StructLayout(LayoutKind.Sequential, Size = 52)] internal struct CRegObject { }

    [StructLayout(LayoutKind.Sequential, Size = 1)]
    internal struct CRegParser
    {
        // +0 position, +4 size, +8 data.
        [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct CParseBuffer { }
    }

    // +16 first and +24 last entry of the object map.
    [StructLayout(LayoutKind.Sequential, Size = 32)] internal struct _ATL_COM_MODULE70 { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _ATL_OBJMAP_ENTRY30 { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _ATL_REGMAP_ENTRY { }

    // Enumerators: reference count at +24; begin, end and cursor at +16, +24 and +32.
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct av { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct ax { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct az { }
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct dh { }

    // +4 CComAutoDeleteCriticalSection.
    [StructLayout(LayoutKind.Sequential, Size = 29)] internal struct bc { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct ey { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct fj { }

    // CA2W: +0 the wide string, then an inline buffer of 128 characters.
    [StructLayout(LayoutKind.Sequential, Size = 264)] internal struct CA2W { }

    // COM objects: reference count at +4 (hb, hd) or +52 (hc).
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct hb { }
    [StructLayout(LayoutKind.Sequential, Size = 56)] internal struct hc { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct hd { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct he { }

    // A simple map: +0 keys, +8 values, +16 size.
    [StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CSimpleMap { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct hz { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ia { }

    // Temporary buffers: +0 the buffer, then its inline storage.
    [StructLayout(LayoutKind.Sequential, Size = 1032)] internal struct TempCharBuffer1024 { }
    [StructLayout(LayoutKind.Sequential, Size = 264)] internal struct TempCharBuffer256 { }
    [StructLayout(LayoutKind.Sequential, Size = 264)] internal struct TempByteBuffer256 { }
}

namespace ATL._ATL_SAFE_ALLOCA_IMPL
{
    // +0 the first node of the allocator's list.
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct CAtlSafeAllocBufferManager
    {
        // +0 the next node.
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct CAtlSafeAllocBufferNode { }
    }
}

internal partial class Module1
{
    internal static void AtlThrow(int hr)
    {
        throw new COMException(null, hr);
    }

    internal static unsafe int ExpansionVectorClearReplacements(ATL.CExpansionVector* self)
    {
        void** keys = *(void***)self;
        void** values = *(void***)((byte*)self + sizeof(void*));
        int size = *(int*)((byte*)self + 2 * sizeof(void*));
        for (int i = 0; i < size; i++)
        {
            DeleteArray(keys[i]);
            DeleteArray(values[i]);
        }
        SimpleMapRemoveAll((ATL.CSimpleMap*)self);
        return 0;
    }

    internal static unsafe int AtlModuleUpdateRegistryFromResource(ATL.CAtlModule* self, sbyte* lpszRes, int bRegister, ATL._ATL_REGMAP_ENTRY* pMapEntries)
    {
        NoteStandInCall($"AtlModuleUpdateRegistryFromResource {new string(lpszRes)} {bRegister}");
        return 0;
    }

    internal static unsafe int ObjMapEntryRegisterClassObject(ATL._ATL_OBJMAP_ENTRY30* pEntry, uint dwClsContext, uint dwFlags)
    {
        NoteStandInCall($"ObjMapEntryRegisterClassObject {(nint)pEntry} {dwClsContext} {dwFlags}");
        // COM refuses to register a class object for no class context.
        return dwClsContext == 0u ? unchecked((int)0x80070057) : 0;
    }
}

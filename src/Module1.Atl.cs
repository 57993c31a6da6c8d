/*
 * Low-level helpers that work on raw object memory at fixed byte offsets: CANopen data objects,
 * registry keys, COM reference counts, enumerator cursors, growable maps and scratch buffers.
 * ExeModuleLock, ExeModuleUnlock and MonitorShutdown share the lock counter at byte 8 of the
 * module. ExeModuleUnlock wakes MonitorShutdown through the event handle at byte 52 and the
 * activity flag stored just after it. The enumerator Reset and Skip functions share begin, end and
 * cursor slots at two, three and four pointer widths. Each TempBuffer Allocate is paired with its
 * Release, and the checked arithmetic helpers return E_INVALIDARG instead of wrapping.
 */
using lIFRBuilderALib;
using lINtCCanO25Lib;
using Microsoft.VisualC;
using std;
using std.gt;
using System.Runtime.InteropServices;
using ATL;

internal partial class Module1
{
    /// <summary>
    /// Returns the address of the child link stored at byte 8 of the tree node, not its value, so a
    /// caller can rewrite that link in place.
    /// </summary>
    internal static unsafe std.gt._Node** GetRightNodeRef(std.gt._Node* node)
    {
        return (std.gt._Node**)((byte*)node + 8);
    }

    /// <summary>
    /// Returns the address of the child link stored at byte 0 of the node, which is the node
    /// pointer itself reinterpreted.
    /// </summary>
    internal static unsafe std.gt._Node** GetLeftNodeRef(std.gt._Node* node)
    {
        return (std.gt._Node**)node;
    }

    /// <summary>
    /// The CANopen Destroy wrappers below cast to CCanOpenData and share one teardown, which relies
    /// on each object's common data sitting at its start.
    /// </summary>
    internal static unsafe void DestroyElmbData(CELMBData* self)
    {
        DestroyCanOpenData((CCanOpenData*)self);
    }

    internal static unsafe void DestroyEmergencyData(CCanOpenEmergencyData* self)
    {
        DestroyCanOpenData((CCanOpenData*)self);
    }

    /// <summary>
    /// Reports a match only when the short at byte 120 equals the given cob; the data bytes are not
    /// read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool Canopen401DataHandles(CCanOpen401Data* self, short cob, byte* data)
    {
        return *(short*)((byte*)self + 120) == cob;
    }

    internal static unsafe void DestroyBootUpData(CCanOpenBootUpData* self)
    {
        DestroyCanOpenData((CCanOpenData*)self);
    }

    internal static unsafe void DestroyNodeGuardInterval(CCanOpenNodeGuardInterval* self)
    {
        DestroyCanOpenData((CCanOpenData*)self);
    }

    /// <summary>
    /// This object claims no cob: it returns false for every input, and its GetCob returns 0.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NodeGuardIntervalHandles(CCanOpenNodeGuardInterval* self, short cob, byte* data)
    {
        return false;
    }

    internal static unsafe short NodeGuardIntervalGetCob(CCanOpenNodeGuardInterval* self)
    {
        return 0;
    }

    internal static unsafe void NodeGuardIntervalGetValue(CCanOpenNodeGuardInterval* self, ATL.CComVariant* data, byte* buf)
    {
        // When the value cannot be copied, the output variant becomes VT_ERROR holding the failing
        // HRESULT, and then AtlThrow is called with it.
        const short VT_ERROR = 10;
        // The stored variant lives at byte 88 of the object.
        ATL.CComVariant* value = (ATL.CComVariant*)((byte*)self + 88);
        // Copying a variant onto itself is skipped, so passing the stored variant as the output
        // does nothing.
        if (data != value)
        {
            int hr = VariantCopy((tagVARIANT*)data, (tagVARIANT*)value);
            if (hr < 0)
            {
                *(short*)data = VT_ERROR;
                *(int*)((byte*)data + 8) = hr;
                AtlThrow(hr);
            }
        }
    }

    internal static unsafe void DestroySyncInterval(CCanOpenSYNCInterval* self)
    {
        DestroyCanOpenData((CCanOpenData*)self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SyncIntervalHandles(CCanOpenSYNCInterval* self, short cob, byte* data)
    {
        return false;
    }

    internal static unsafe short SyncIntervalGetCob(CCanOpenSYNCInterval* self)
    {
        return 0;
    }

    /// <summary>
    /// Same copy rule as NodeGuardIntervalGetValue: the variant at byte 88 is copied out, self-copy
    /// is skipped, and a failed copy leaves VT_ERROR with the HRESULT before AtlThrow.
    /// </summary>
    internal static unsafe void SyncIntervalGetValue(CCanOpenSYNCInterval* self, ATL.CComVariant* data, byte* buf)
    {
        const short VT_ERROR = 10;
        ATL.CComVariant* value = (ATL.CComVariant*)((byte*)self + 88);
        if (data != value)
        {
            int hr = VariantCopy((tagVARIANT*)data, (tagVARIANT*)value);
            if (hr < 0)
            {
                *(short*)data = VT_ERROR;
                *(int*)((byte*)data + 8) = hr;
                AtlThrow(hr);
            }
        }
    }

    internal static unsafe void DestroySyncData(CCanOpenSYNCData* self)
    {
        DestroyCanOpenData((CCanOpenData*)self);
    }

    /// <summary>
    /// Like the interval objects, SYNC and NMT data take no cob here: Handles is false and GetCob
    /// is 0 for any input.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SyncDataHandles(CCanOpenSYNCData* self, short cob, byte* data)
    {
        return false;
    }

    internal static unsafe short SyncDataGetCob(CCanOpenSYNCData* self)
    {
        return 0;
    }

    internal static unsafe void DestroyNmtData(CCanOpenNMTData* self)
    {
        DestroyCanOpenData((CCanOpenData*)self);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool NmtDataHandles(CCanOpenNMTData* self, short cob, byte* data)
    {
        return false;
    }

    internal static unsafe short NmtDataGetCob(CCanOpenNMTData* self)
    {
        return 0;
    }

    /// <summary>
    /// Creates the child list only once; a node whose slot at byte 8 is already set keeps its list.
    /// </summary>
    internal static unsafe void EnsureAddrNodeChildList(CAddrNode* node)
    {
        void** listSlot = (void**)((byte*)node + 8);
        if (*listSlot != null)
        {
            return;
        }
        // The block holds an int and two pointers: the head-node pointer at one pointer width and
        // the element count at two.
        std.af* list = (std.af*)@new((uint)(4 + 2 * sizeof(void*)));
        bool constructed = false;
        try
        {
            if (list != null)
            {
                *(void**)((byte*)list + sizeof(void*)) = ListNewHeadNode(list);
                *(int*)((byte*)list + 2 * sizeof(void*)) = 0;
            }
            constructed = true;
        }
        finally
        {
            // If building the head node throws, the half-built block is deleted, and the slot
            // stays null so a later call can try again.
            if (!constructed)
            {
                delete(list);
            }
        }
        *listSlot = list;
    }

    /// <summary>
    /// Copies a zero-terminated string of 2-byte chars into a new array. For example, "ab" gives
    /// count 3 and bytes 6, and the copy includes the terminator.
    /// </summary>
    internal static unsafe char* StrDupA(char* szSource)
    {
        char* end = szSource;
        while (*end != 0)
        {
            end++;
        }
        uint count = (uint)(end - szSource + 1);
        // Counts above 2147483647 would overflow when doubled, so the byte size saturates to
        // uint.MaxValue instead of wrapping to a small allocation.
        uint bytes = count <= 2147483647u ? count << 1 : uint.MaxValue;
        char* copy = (char*)NewArray(bytes);
        // When the allocation returns null, nothing is copied and null is returned.
        if (copy != null)
        {
            char* source = szSource;
            char* target = copy;
            char current;
            do
            {
                current = *source++;
                *target++ = current;
            } while (current != 0);
        }
        return copy;
    }

    /// <summary>
    /// Thread entry point: pv must be the CExeModule, and the thread ends when MonitorShutdown
    /// returns.
    /// </summary>
    internal static unsafe uint MonitorProc(void* pv)
    {
        MonitorShutdown((CExeModule*)pv);
        return 0u;
    }

    /// <summary>
    /// Drop to zero marks activity (byte after the event handle) and signals the event, so
    /// MonitorShutdown starts its idle check.
    /// </summary>
    internal static unsafe int ExeModuleUnlock(CExeModule* module)
    {
        int count = InterlockedDecrement((int*)((byte*)module + 8));
        if (count == 0)
        {
            *(sbyte*)((byte*)module + 52 + sizeof(void*)) = 1;
            SetEvent(*(void**)((byte*)module + 52));
        }
        return count;
    }

    internal static unsafe int ExeModuleLock(CExeModule* module)
    {
        return InterlockedIncrement((int*)((byte*)module + 8));
    }

    /// <summary>
    /// Runs until the module has stayed idle: after each wake-up it keeps clearing the activity
    /// flag while the event is signalled again within 5 seconds, then checks activity and the lock
    /// count.
    /// </summary>
    internal static unsafe void MonitorShutdown(CExeModule* module)
    {
        const uint WM_QUIT = 18u;
        int* lockCount = (int*)((byte*)module + 8);
        void* shutdownEvent = *(void**)((byte*)module + 52);
        byte* activity = (byte*)module + 52 + sizeof(void*);
        while (true)
        {
            // Blocks with no timeout until the first unlock to zero.
            WaitForSingleObject(shutdownEvent, uint.MaxValue);
            do
            {
                *activity = 0;
            } while (WaitForSingleObject(shutdownEvent, 5000u) == 0u);
            if (*activity == 0 && *lockCount == 0)
            {
                // Class objects are suspended, and the state is checked again so that a lock or
                // unlock racing with the suspension sends the loop back to waiting.
                CoSuspendClassObjects();
                if (*activity == 0 && *lockCount == 0)
                {
                    break;
                }
            }
        }
        CloseHandle(shutdownEvent);
        // Stops the message loop of the thread whose id is stored at byte 48 of the module.
        PostThreadMessageA((uint)(*(int*)((byte*)module + 48)), WM_QUIT, 0u, 0);
    }

    /// <summary>
    /// Returns the position just after the first character of p1 that appears anywhere in p2, or
    /// null if none does. For example, p1 "ab-c" and p2 "-/" returns a pointer to "c".
    /// </summary>
    internal static unsafe sbyte* FindOneOf(sbyte* p1, sbyte* p2)
    {
        for (; *p1 != 0; p1++)
        {
            for (sbyte* candidate = p2; *candidate != 0; candidate++)
            {
                if (*p1 == *candidate)
                {
                    return p1 + 1;
                }
            }
        }
        return null;
    }

    internal static unsafe sbyte* GetNullString()
    {
        return null;
    }

    internal static unsafe uint EnumConnectionsAddRef(ATL.av* self)
    {
        return (uint)InterlockedIncrement((int*)((byte*)self + 24));
    }

    /// <summary>
    /// Moves the cursor (four pointer widths) back to the begin slot (two pointer widths) and
    /// returns S_OK.
    /// </summary>
    internal static unsafe int EnumConnectionsReset(ATL.ax* self)
    {
        *(void**)((byte*)self + 4 * sizeof(void*)) = *(void**)((byte*)self + 2 * sizeof(void*));
        return 0;
    }

    /// <summary>
    /// A null pv creates a plain server object; a non-null pv is handed to the aggregated form.
    /// </summary>
    internal static unsafe int CreatorCreateInstance(void* pv, _GUID* riid, void** ppv)
    {
        int hr;
        if (pv == null)
        {
            hr = CreateServerObject(null, riid, ppv);
        }
        else
        {
            hr = CreateAggregatedServerObject(pv, riid, ppv);
        }
        return hr;
    }

    internal static unsafe uint ObjectAddRef(ATL.hb* self)
    {
        return (uint)InterlockedIncrement((int*)((byte*)self + 4));
    }

    /// <summary>
    /// When the count at byte 4 reaches zero, the object is torn down and its memory freed, so self
    /// must not be used after a zero return.
    /// </summary>
    internal static unsafe uint ObjectRelease(ATL.hb* self)
    {
        uint count = (uint)InterlockedDecrement((int*)((byte*)self + 4));
        if (count == 0u && self != null)
        {
            DestroyObject(self);
            delete(self);
        }
        return count;
    }

    internal static unsafe uint ComObjectAddRef(ATL.hc* self)
    {
        return (uint)InterlockedIncrement((int*)((byte*)self + 52));
    }

    internal static unsafe uint CachedObjectAddRef(ATL.hd* self)
    {
        return (uint)InterlockedIncrement((int*)((byte*)self + 4));
    }

    internal static unsafe void DestroyOpcServer(ATL.he* self)
    {
        DestroyCOPCServer((COPCServer*)self);
    }

    /// <summary>
    /// This enumerator steps over elements of two pointers' room (a pointer and a DWORD). It
    /// returns E_INVALIDARG for zero and S_FALSE when fewer than celt remain. For example, with 3
    /// left and celt 5, the cursor moves to the end and 1 is returned.
    /// </summary>
    internal static unsafe int EnumConnectionsSkip(ATL.ax* self, uint celt)
    {
        if (celt == 0u)
        {
            return unchecked((int)0x80070057);
        }
        byte* current = *(byte**)((byte*)self + 4 * sizeof(void*));
        byte* end = *(byte**)((byte*)self + 3 * sizeof(void*));
        // The byte distance divided by the element size gives the number of elements left. The end
        // pointer is never before the cursor, so the result is never negative.
        uint remaining = (uint)((end - current) / (2 * sizeof(void*)));
        // Clamps to what is left so the cursor never passes the end.
        uint skipped = celt > remaining ? remaining : celt;
        *(byte**)((byte*)self + 4 * sizeof(void*)) = current + (long)skipped * 2 * sizeof(void*);
        // Returns S_FALSE (1) when fewer were skipped than asked, otherwise S_OK.
        return celt != skipped ? 1 : 0;
    }

    internal static unsafe int AddUInt32Checked(uint* ptResult, uint tLeft, uint tRight)
    {
        // Tests for overflow before adding. For example, 0xFFFFFFF0 plus 0x20 fails because 15 is
        // less than 32.
        if (uint.MaxValue - tLeft < tRight)
        {
            return unchecked((int)0x80070057);
        }
        *ptResult = tLeft + tRight;
        return 0;
    }

    /// <summary>
    /// Each block gets an 8-byte header that links it at the head of the allocator's list, and the
    /// caller receives the memory just after the header.
    /// </summary>
    internal static unsafe void* SafeAllocaAllocate(ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager* allocator, uint nRequestedSize)
    {
        uint size = default;
        // Requests within 8 of uint.MaxValue would wrap when the header is added, so they go to
        // AtlThrow with E_INVALIDARG.
        if (uint.MaxValue - nRequestedSize >= 8u)
        {
            size = nRequestedSize + 8u;
        }
        else
        {
            AtlThrow(unchecked((int)0x80070057));
        }
        var node = (ATL._ATL_SAFE_ALLOCA_IMPL.CAtlSafeAllocBufferManager.CAtlSafeAllocBufferNode*)malloc(size);
        if (node == null)
        {
            return null;
        }
        *(void**)node = *(void**)allocator;
        *(void**)allocator = node;
        // Returns null when malloc fails; the list is left as it was.
        return (byte*)node + 8;
    }

    internal static unsafe int ModuleUpdateRegistryFromResource(ATL.CComModule* module, sbyte* lpszRes, int bRegister, ATL._ATL_REGMAP_ENTRY* pMapEntries)
    {
        return AtlModuleUpdateRegistryFromResource((ATL.CAtlModule*)module, lpszRes, bRegister, pMapEntries);
    }

    /// <summary>
    /// The registry object returns E_NOTIMPL for every interface and fixed counts from AddRef and
    /// Release, so its lifetime is not governed by these counts.
    /// </summary>
    internal static unsafe int RegObjectQueryInterface(ATL.CRegObject* self, _GUID* riid, void** ppv)
    {
        return unchecked((int)0x80004001);
    }

    internal static unsafe uint RegObjectAddRef(ATL.CRegObject* self)
    {
        return 1u;
    }

    internal static unsafe uint RegObjectRelease(ATL.CRegObject* self)
    {
        return 0u;
    }

    internal static unsafe int RegObjectClearReplacements(ATL.CRegObject* self)
    {
        // The critical section after the expansion vector serializes the clear against other users
        // of the same lock.
        _RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)((byte*)self + 4 + 3 * sizeof(void*));
        EnterCriticalSection(section);
        int hr = ExpansionVectorClearReplacements((ATL.CExpansionVector*)((byte*)self + 4));
        LeaveCriticalSection(section);
        return hr;
    }

    /// <summary>
    /// Frees the key array (byte 0) and value array (one pointer width) and sets the count (two
    /// pointer widths) to zero. Pointers are nulled so a second call frees nothing.
    /// </summary>
    internal static unsafe void SimpleMapRemoveAll(ATL.CSimpleMap* map)
    {
        void** keys = (void**)map;
        if (*keys != null)
        {
            free(*keys);
            *keys = null;
        }
        void** values = (void**)((byte*)map + sizeof(void*));
        if (*values != null)
        {
            free(*values);
            *values = null;
        }
        *(int*)((byte*)map + 2 * sizeof(void*)) = 0;
    }

    internal static int HResultFromLastError()
    {
        uint error = GetLastError();
        // Zero stays S_OK, and values with the high bit set already look like HRESULTs and pass
        // through. Others keep their low 16 bits under the Win32 facility, so 5 becomes
        // 0x80070005.
        if ((int)error <= 0)
        {
            return (int)error;
        }
        return unchecked((int)(error & 0xFFFFu | 0x80070000u));
    }

    internal static unsafe void FreeOwnedPointer(ATL.hz* holder)
    {
        // The slot is cleared so the holder no longer points at the freed memory.
        DeleteArray(*(void**)holder);
        *(void**)holder = null;
    }

    internal static unsafe void FreeOwnedString(ATL.ia* holder)
    {
        DeleteArray(*(void**)holder);
        *(void**)holder = null;
    }

    internal static unsafe void CheckedMemcpy(void* _S1, uint _S1max, void* _S2, uint _N)
    {
        // An error of 80 (STRUNCATE) is accepted as success. Errors 12 (ENOMEM), 22 (EINVAL) and
        // 34 (ERANGE) are mapped to the matching HRESULT and raised through AtlThrow.
        switch (memcpy_s(_S1, _S1max, _S2, _N))
        {
            case 0:
            case 80:
                break;
            case 12:
                AtlThrow(unchecked((int)0x8007000E));
                break;
            case 22:
            case 34:
                AtlThrow(unchecked((int)0x80070057));
                break;
            default:
                AtlThrow(unchecked((int)0x80004005));
                break;
        }
    }

    /// <summary>
    /// Grows each array by one slot with _recalloc, stores the pair at the old count, then
    /// increments the count. Returns 1 on success and 0 when either allocation fails.
    /// </summary>
    internal static unsafe int SimpleMapAdd(ATL.CSimpleMap* map, sbyte** key, char** val)
    {
        int* size = (int*)((byte*)map + 2 * sizeof(void*));
        sbyte** keys = (sbyte**)_recalloc(*(void**)map, (uint)(*size + 1), (uint)sizeof(void*));
        if (keys == null)
        {
            return 0;
        }
        *(sbyte***)map = keys;
        char** values = (char**)_recalloc(*(void**)((byte*)map + sizeof(void*)), (uint)(*size + 1), (uint)sizeof(void*));
        if (values == null)
        {
            return 0;
        }
        *(char***)((byte*)map + sizeof(void*)) = values;
        SimpleMapSetAtIndex(map, *size, key, val);
        *size = *size + 1;
        return 1;
    }

    /// <summary>
    /// Only the key and value pointers are copied into the slots; the strings they point to are not
    /// copied.
    /// </summary>
    internal static unsafe void SimpleMapSetAtIndex(ATL.CSimpleMap* map, int nIndex, sbyte** key, char** val)
    {
        sbyte** keySlot = *(sbyte***)map + nIndex;
        bool keyStored = false;
        try
        {
            if (keySlot != null)
            {
                *keySlot = *key;
            }
            keyStored = true;
        }
        finally
        {
            if (!keyStored)
            {
                PlacementDeleteKey(keySlot, *(sbyte***)map + nIndex);
            }
        }
        char** valueSlot = *(char***)((byte*)map + sizeof(void*)) + nIndex;
        bool valueStored = false;
        try
        {
            if (valueSlot != null)
            {
                *valueSlot = *val;
            }
            valueStored = true;
        }
        finally
        {
            if (!valueStored)
            {
                PlacementDeleteValue(valueSlot, *(char***)((byte*)map + sizeof(void*)) + nIndex);
            }
        }
    }

    internal static unsafe void PlacementDeleteKey(void* memory, sbyte** slot)
    {
    }

    internal static unsafe void PlacementDeleteValue(void* memory, char** slot)
    {
    }

    internal static unsafe int MultiplyInt32Checked(int* piResult, int iLeft, int iRight)
    {
        // The product is formed in 64 bits so it cannot overflow before the range test.
        long product = (long)iLeft * iRight;
        // Adding 2^31 maps the int range onto 0 to 2^32-1, and the ulong cast turns anything below
        // int.MinValue into a huge value. For example, 65536 times 32768 is 2^31, which becomes
        // 2^32 and fails.
        if ((ulong)(product + 2147483648L) <= 4294967295ul)
        {
            *piResult = (int)product;
            return 0;
        }
        return unchecked((int)0x80070057);
    }

    internal static unsafe void TempCharBuffer1024Release(ATL.TempCharBuffer1024* buffer)
    {
        // The buffer's pointer aims at its own inline storage just after the pointer unless a heap
        // block was taken, so only a heap block is freed.
        if (*(void**)buffer != (byte*)buffer + sizeof(void*))
        {
            TempCharBuffer1024FreeHeap(buffer);
        }
    }

    internal static unsafe void TempCharBuffer1024FreeHeap(ATL.TempCharBuffer1024* buffer)
    {
        free(*(void**)buffer);
    }

    internal static unsafe sbyte* TempCharBuffer1024Allocate(ATL.TempCharBuffer1024* buffer, uint nElements)
    {
        // Requests up to 1024 use the inline storage. Larger ones are malloc'd, and a failure goes
        // to AtlThrow with E_OUTOFMEMORY.
        if (nElements > 1024u)
        {
            TempCharBuffer1024AllocateHeap(buffer, nElements);
        }
        else
        {
            *(void**)buffer = (byte*)buffer + sizeof(void*);
        }
        return *(sbyte**)buffer;
    }

    internal static unsafe void TempCharBuffer1024AllocateHeap(ATL.TempCharBuffer1024* buffer, uint nBytes)
    {
        sbyte* memory = (sbyte*)malloc(nBytes);
        if (memory == null)
        {
            AtlThrow(unchecked((int)0x8007000E));
        }
        *(sbyte**)buffer = memory;
    }

    internal static unsafe ATL.CRegParser.CParseBuffer* ParseBufferInit(ATL.CRegParser.CParseBuffer* buffer, int nInitial)
    {
        // Sizes below 100 are replaced by 1000, so 50 gives a 1000-byte buffer while 100 stays
        // 100.
        if (nInitial < 100)
        {
            nInitial = 1000;
        }
        *(int*)buffer = 0;
        *(int*)((byte*)buffer + 4) = nInitial;
        sbyte* data = (sbyte*)CoTaskMemAlloc((uint)nInitial);
        *(sbyte**)((byte*)buffer + 8) = data;
        // The first byte is zeroed so the buffer starts as an empty string; a failed allocation
        // leaves a null data pointer.
        if (data != null)
        {
            *data = 0;
        }
        return buffer;
    }

    internal static unsafe void ParseBufferFree(ATL.CRegParser.CParseBuffer* buffer)
    {
        CoTaskMemFree(*(void**)((byte*)buffer + 8));
    }

    internal static unsafe sbyte* FindCharA(sbyte* lpsz, sbyte ch)
    {
        if (lpsz == null)
        {
            return null;
        }
        // CharNextA steps over whole multibyte characters, so a trail byte equal to ch is not
        // reported as a match. Unlike FindOneOf, this returns the matching position itself.
        while (*lpsz != 0)
        {
            if (*lpsz == ch)
            {
                return lpsz;
            }
            lpsz = CharNextA(lpsz);
        }
        return null;
    }

    /// <summary>
    /// Uses the same error mapping as CheckedMemcpy; on the paths that do not throw it returns the
    /// CRT result, either 0 or 80.
    /// </summary>
    internal static unsafe int CheckedMbsnbcpy(sbyte* _Dest, uint _SizeInChars, sbyte* _Source, uint _Count)
    {
        int result = _mbsnbcpy_s((byte*)_Dest, _SizeInChars, (byte*)_Source, _Count);
        switch (result)
        {
            case 0:
            case 80:
                break;
            case 12:
                AtlThrow(unchecked((int)0x8007000E));
                break;
            case 22:
            case 34:
                AtlThrow(unchecked((int)0x80070057));
                break;
            default:
                AtlThrow(unchecked((int)0x80004005));
                return 0;
        }
        return result;
    }

    internal static unsafe void* TaskMemRecalloc(void* pvMemory, uint nCount, uint nSize)
    {
        // The 64-bit product catches sizes that do not fit in 32 bits. For example, 65536 times
        // 65536 is 2^32, so null is returned without touching pvMemory.
        ulong bytes = (ulong)nCount * nSize;
        if (bytes > 4294967295ul)
        {
            return null;
        }
        return CoTaskMemRealloc(pvMemory, (uint)bytes);
    }

    internal static unsafe int RegKeySetStringValue(ATL.CRegKey* key, sbyte* pszValueName, sbyte* pszValue, uint dwType)
    {
        if (pszValue == null)
        {
            AtlThrow(unchecked((int)0x80004005));
        }
        // The byte count includes the terminator, so "abc" is stored as 4 bytes.
        return RegSetValueExA(*(HKEY__**)key, pszValueName, 0u, dwType, (byte*)pszValue, (uint)(lstrlenA(pszValue) + 1));
    }

    internal static unsafe void TempCharBuffer256Release(ATL.TempCharBuffer256* buffer)
    {
        if (*(void**)buffer != (byte*)buffer + sizeof(void*))
        {
            TempCharBuffer256FreeHeap(buffer);
        }
    }

    internal static unsafe void TempCharBuffer256FreeHeap(ATL.TempCharBuffer256* buffer)
    {
        free(*(void**)buffer);
    }

    /// <summary>
    /// Same inline-or-heap rule as the 1024 version, with the inline limit at 256 elements.
    /// </summary>
    internal static unsafe sbyte* TempCharBuffer256Allocate(ATL.TempCharBuffer256* buffer, uint nElements)
    {
        if (nElements > 256u)
        {
            TempCharBuffer256AllocateHeap(buffer, nElements);
        }
        else
        {
            *(void**)buffer = (byte*)buffer + sizeof(void*);
        }
        return *(sbyte**)buffer;
    }

    internal static unsafe void TempCharBuffer256AllocateHeap(ATL.TempCharBuffer256* buffer, uint nBytes)
    {
        sbyte* memory = (sbyte*)malloc(nBytes);
        if (memory == null)
        {
            AtlThrow(unchecked((int)0x8007000E));
        }
        *(sbyte**)buffer = memory;
    }

    internal static unsafe int RegKeySetMultiStringValue(ATL.CRegKey* key, sbyte* pszValueName, sbyte* pszValue)
    {
        const uint REG_MULTI_SZ = 7u;
        if (pszValue == null)
        {
            AtlThrow(unchecked((int)0x80004005));
        }
        uint total = 0u;
        sbyte* current = pszValue;
        uint length;
        // Walks the strings one by one and stops after the empty string that ends the list, whose
        // terminator is also counted. For example, "a\0bc\0\0" gives 2 + 3 + 1 = 6 bytes.
        do
        {
            length = (uint)(lstrlenA(current) + 1);
            current += length;
            total += length;
        } while (length != 1u);
        return RegSetValueExA(*(HKEY__**)key, pszValueName, 0u, REG_MULTI_SZ, (byte*)pszValue, total);
    }

    internal static unsafe void TempByteBuffer256Release(ATL.TempByteBuffer256* buffer)
    {
        if (*(void**)buffer != (byte*)buffer + sizeof(void*))
        {
            TempByteBuffer256FreeHeap(buffer);
        }
    }

    internal static unsafe void TempByteBuffer256FreeHeap(ATL.TempByteBuffer256* buffer)
    {
        free(*(void**)buffer);
    }

    /// <summary>
    /// Same inline-or-heap rule for byte elements: up to 256 stay inline and larger requests go to
    /// malloc.
    /// </summary>
    internal static unsafe byte* TempByteBuffer256Allocate(ATL.TempByteBuffer256* buffer, uint nElements)
    {
        if (nElements > 256u)
        {
            TempByteBuffer256AllocateHeap(buffer, nElements);
        }
        else
        {
            *(void**)buffer = (byte*)buffer + sizeof(void*);
        }
        return *(byte**)buffer;
    }

    internal static unsafe void TempByteBuffer256AllocateHeap(ATL.TempByteBuffer256* buffer, uint nBytes)
    {
        byte* memory = (byte*)malloc(nBytes);
        if (memory == null)
        {
            AtlThrow(unchecked((int)0x8007000E));
        }
        *(byte**)buffer = memory;
    }

    /// <summary>
    /// Converts one hex digit of either case, so 'b' and 'B' both give 11. Any other character
    /// gives 0, the same as '0'.
    /// </summary>
    internal static byte HexDigitValue(sbyte ch)
    {
        if (ch >= '0' && ch <= '9')
        {
            return (byte)(ch - '0');
        }
        if (ch >= 'A' && ch <= 'F')
        {
            return (byte)(ch - 'A' + 10);
        }
        if (ch >= 'a' && ch <= 'f')
        {
            return (byte)(ch - 'a' + 10);
        }
        return 0;
    }

    /// <summary>
    /// Returns the RegCloseKey result and nulls the handle, so a second call does nothing and
    /// returns 0.
    /// </summary>
    internal static unsafe int RegKeyClose(ATL.CRegKey* key)
    {
        int result = 0;
        HKEY__* handle = *(HKEY__**)key;
        if (handle != null)
        {
            result = RegCloseKey(handle);
            *(HKEY__**)key = null;
        }
        return result;
    }

    /// <summary>
    /// Same close as RegKeyClose, but the result is dropped.
    /// </summary>
    internal static unsafe void RegKeyDestroy(ATL.CRegKey* key)
    {
        HKEY__* handle = *(HKEY__**)key;
        if (handle != null)
        {
            RegCloseKey(handle);
            *(HKEY__**)key = null;
        }
    }

    /// <summary>
    /// Same mapping as HResultFromLastError, applied to a given code.
    /// </summary>
    internal static int HResultFromWin32(uint nError)
    {
        if ((int)nError <= 0)
        {
            return (int)nError;
        }
        return unchecked((int)(nError & 0xFFFFu | 0x80070000u));
    }

    /// <summary>
    /// Both static overloads return E_FAIL whatever arguments they get.
    /// </summary>
    internal static unsafe int ModuleUpdateRegistryFromResourceStatic(ATL.CComModule* module, sbyte* lpszRes, int bRegister, ATL._ATL_REGMAP_ENTRY* pMapEntries)
    {
        return unchecked((int)0x80004005);
    }

    internal static unsafe int ModuleUpdateRegistryFromResourceStatic(ATL.CComModule* module, uint nResID, int bRegister, ATL._ATL_REGMAP_ENTRY* pMapEntries)
    {
        return unchecked((int)0x80004005);
    }

    internal static unsafe int ModuleGetLockCount(ATL.CAtlModule* module)
    {
        return *(int*)((byte*)module + 8);
    }

    internal static unsafe uint EnumConnectionPointsAddRef(ATL.az* self)
    {
        return (uint)InterlockedIncrement((int*)((byte*)self + 24));
    }

    /// <summary>
    /// This is the same contract as EnumConnectionsSkip, but for pointer elements.
    /// </summary>
    internal static unsafe int EnumConnectionPointsSkip(ATL.dh* self, uint celt)
    {
        if (celt == 0u)
        {
            return unchecked((int)0x80070057);
        }
        // Elements here are one pointer wide, so on a 64-bit build 24 bytes between cursor and end
        // means 3 elements remain.
        byte* current = *(byte**)((byte*)self + 4 * sizeof(void*));
        byte* end = *(byte**)((byte*)self + 3 * sizeof(void*));
        uint remaining = (uint)((end - current) / sizeof(void*));
        uint skipped = celt > remaining ? remaining : celt;
        *(byte**)((byte*)self + 4 * sizeof(void*)) = current + (long)skipped * sizeof(void*);
        return celt != skipped ? 1 : 0;
    }

    internal static unsafe int EnumConnectionPointsReset(ATL.dh* self)
    {
        *(void**)((byte*)self + 4 * sizeof(void*)) = *(void**)((byte*)self + 2 * sizeof(void*));
        return 0;
    }

    internal static unsafe int RegisterClassObjects(ATL._ATL_COM_MODULE70* pComModule, uint dwClsContext, uint dwFlags)
    {
        if (pComModule == null)
        {
            return unchecked((int)0x80070057);
        }
        // Starts at S_FALSE, so an empty map returns 1.
        int hr = 1;
        ATL._ATL_OBJMAP_ENTRY30** entry = *(ATL._ATL_OBJMAP_ENTRY30***)((byte*)pComModule + 2 * sizeof(void*));
        ATL._ATL_OBJMAP_ENTRY30** end = *(ATL._ATL_OBJMAP_ENTRY30***)((byte*)pComModule + 3 * sizeof(void*));
        // Stops at the first failing registration, and null entries in the map are skipped.
        for (; entry < end && hr >= 0; entry++)
        {
            if (*entry != null)
            {
                hr = ObjMapEntryRegisterClassObject(*entry, dwClsContext, dwFlags);
            }
        }
        return hr;
    }

    /// <summary>
    /// Compares all 16 bytes and returns 1 only when every byte matches.
    /// </summary>
    internal static unsafe int IsEqualGUID(_GUID* rguid1, _GUID* rguid2)
    {
        byte* first = (byte*)rguid1;
        byte* second = (byte*)rguid2;
        for (int i = 0; i < 16; i++)
        {
            if (first[i] != second[i])
            {
                return 0;
            }
        }
        return 1;
    }
}

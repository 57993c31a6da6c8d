/*
 * Glue routines that act on native object layouts through fixed pointer offsets, so each field's
 * position is part of every method's contract. The transaction methods unpack int slots of their
 * object and pass them to the group's async read, write and refresh calls; refresh transactions
 * first run TransactionInit, then store their source in a slot that their Execute reads back. A
 * transaction queue waits on two handles and dequeues when the second is signalled. The remaining
 * helpers wrap Win32 critical sections, COM VARIANTs and ANSI-to-wide conversion, match wildcard
 * patterns, filter and browse address-space nodes, and sort or move arrays of wide-string pointers
 * with an OLE-string less-than.
 */
using System.Runtime.InteropServices;

internal partial class Module1
    {
        internal static unsafe int ReadTransactionExecute(CReadTransaction* self)
        {
            // Passes int slots 5, 6, 8, 9, 10 and then 4 as the arguments, in that order, with
            // slots 6, 9 and 4 read as unsigned. The slot order has to match both the object
            // layout and GroupAsyncRead's parameter order.
            return GroupAsyncRead(*((int*)self + 5), (uint)*((int*)self + 6), *((int*)self + 8), (uint)*((int*)self + 9), *((int*)self + 10), (uint)*((int*)self + 4));
        }

        internal static unsafe int bhz(CReadTransaction* self)
        {
            // Returns 0 without touching self; the Read2, Write, Write2, Refresh and Refresh2
            // variants below do the same.
            return 0;
        }

        internal static unsafe int Read2TransactionExecute(CRead2Transaction* self)
        {
            // Unlike the plain read, slot 4 is the second argument here, and only four slots (5,
            // 4, 8, 9) are passed.
            return GroupAsyncRead2(*((int*)self + 5), (uint)*((int*)self + 4), (uint)*((int*)self + 8), *((int*)self + 9));
        }

        internal static unsafe int bif(CRead2Transaction* self)
        {
            return 0;
        }

        internal static unsafe int WriteTransactionExecute(CWriteTransaction* self)
        {
            // Slots 6, 8 and 4 are read as unsigned and slots 9 and 10 as signed; slot 4 is again
            // the last argument.
            return GroupAsyncWrite(*((int*)self + 5), (uint)*((int*)self + 6), (uint)*((int*)self + 8), *((int*)self + 9), *((int*)self + 10), (uint)*((int*)self + 4));
        }

        internal static unsafe int bim(CWriteTransaction* self)
        {
            return 0;
        }

        internal static unsafe int Write2TransactionExecute(CWrite2Transaction* self)
        {
            // Same slot set as the write above, without slot 6, and with slot 4 moved to the
            // second argument.
            return GroupAsyncWrite2(*((int*)self + 5), (uint)*((int*)self + 4), (uint)*((int*)self + 8), *((int*)self + 9), *((int*)self + 10));
        }

        internal static unsafe int bis(CWrite2Transaction* self)
        {
            return 0;
        }

        internal static unsafe int RefreshTransactionInit(CRefreshTransaction* self, uint dwTransactionID, COPCGroup* pOPCGroup, uint dwConnection, int dwSource)
        {
            // The shared fields are filled through the base-type cast first. dwSource is stored
            // even when TransactionInit fails, and that result is returned unchanged.
            int result = TransactionInit((CTransaction*)self, dwTransactionID, pOPCGroup, dwConnection);
            *((int*)self + 8) = dwSource;
            return result;
        }

        internal static unsafe int RefreshTransactionExecute(CRefreshTransaction* self)
        {
            // Slot 8 is the dwSource written by RefreshTransactionInit and becomes the third
            // argument.
            return GroupAsyncRefresh(*((int*)self + 5), (uint)*((int*)self + 6), *((int*)self + 8), (uint)*((int*)self + 4));
        }

        internal static unsafe int biy(CRefreshTransaction* self)
        {
            return 0;
        }

        internal static unsafe int Refresh2TransactionInit(CRefresh2Transaction* self, uint dwTransactionID, COPCGroup* pOPCGroup, uint dwConnection, int dwSource)
        {
            // The Refresh2 layout keeps dwSource in slot 9, not slot 8, and
            // Refresh2TransactionExecute reads it from there.
            int result = TransactionInit((CTransaction*)self, dwTransactionID, pOPCGroup, dwConnection);
            *((int*)self + 9) = dwSource;
            return result;
        }

        internal static unsafe int Refresh2TransactionExecute(CRefresh2Transaction* self)
        {
            // Slot 9 is the dwSource stored by Refresh2TransactionInit.
            return GroupAsyncRefresh2(*((int*)self + 5), *((int*)self + 9), (uint)*((int*)self + 4));
        }

        internal static unsafe int bje(CRefresh2Transaction* self)
        {
            return 0;
        }

        internal static unsafe CTransaction* TransactionQueueWaitForNext(CTransactionQueue* self)
        {
            // Two consecutive handles begin at byte offset 44 of the queue object and are passed
            // as one array.
            void** handles = (void**)((byte*)self + 44);
            // With bWaitAll 0 and a timeout of uint.MaxValue (INFINITE), the call blocks until
            // either handle is signalled and returns that handle's index.
            uint signalled = WaitForMultipleObjects(2u, handles, 0, uint.MaxValue);
            // A result of 0 means the first handle fired, and the method returns null without
            // dequeuing.
            if (signalled != 0)
            {
                while (true)
                {
                    if (signalled == 1)
                    {
                        break;
                    }
                    // Any result other than 0 or 1, such as WAIT_FAILED, triggers a debugger break
                    // and then a fresh wait. A later 0 returns null and a later 1 leaves the loop.
                    DebugBreak();
                    signalled = WaitForMultipleObjects(2u, handles, 0, uint.MaxValue);
                    if (signalled == 0)
                    {
                        return null;
                    }
                }

                // Reached only after index 1, the second handle, is signalled.
                return TransactionQueueDequeue(self);
            }

            return null;
        }

        internal static unsafe sbyte* LogicErrorWhat(std.logic_error* self)
        {
            // The message string object sits at byte offset 12 of the exception, and its C-string
            // pointer is returned.
            return StringCStr((std.cz*)((byte*)self + 12));
        }

        internal static unsafe int ComCriticalSectionInit(ATL.CComCriticalSection* self)
        {
            // Starts as E_FAIL (0x80004005) and becomes S_OK (0) only once
            // InitializeCriticalSection returns normally.
            int hr = unchecked((int)0x80004005);
            try
            {
                // Under low memory InitializeCriticalSection can raise a structured exception
                // instead of returning an error.
                InitializeCriticalSection((_RTL_CRITICAL_SECTION*)self);
                hr = 0;
            }
            catch when (unchecked((int)0xC0000017) == Marshal.GetExceptionCode())
            {
                // Only the out-of-memory status 0xC0000017 is caught and mapped to E_OUTOFMEMORY;
                // any other exception propagates to the caller.
                hr = unchecked((int)0x8007000E);
            }

            return hr;
        }

        internal static unsafe void bkb(CUpdateQueueElem* self)
        {
        }

        /// <summary>
        /// The count argument is ignored, because each node was allocated as a single block and one
        /// delete frees it; the two later AllocatorDeallocate overloads work the same way.
        /// </summary>
        internal static unsafe void AllocatorDeallocate(std.bb* self, std.ay._Node* _Ptr, uint count)
        {
            delete(_Ptr);
        }

        internal static unsafe int CriticalSectionLock(CCriticalSection* self, uint dwTimeout)
        {
            // The critical section lives at byte offset 4. dwTimeout is ignored, so the call waits
            // as long as needed and always returns 1.
            EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 4));
            return 1;
        }

        internal static unsafe int CriticalSectionUnlock(CCriticalSection* self)
        {
            LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)self + 4));
            return 1;
        }

        internal static unsafe uint AsyncIOThreadProc(void* pv)
        {
            // Runs the manager on the calling thread and returns 0 as the thread exit code once
            // AsyncIOMgrRun returns.
            AsyncIOMgrRun((CAsyncIOMgr*)pv);
            return 0u;
        }

        /// <summary>
        /// The int at offset 0 counts how many times the lock was entered, and the pointer at byte
        /// 4 is the critical section. Each pass lowers the count by one and calls
        /// LeaveCriticalSection once, so a count of 3 gives three leaves and ends at 0.
        /// </summary>
        internal static unsafe void RecursiveLockReleaseAll(RecursiveLock* self)
        {
            if (*(int*)self != 0)
            {
                do
                {
                    int count = *(int*)self;
                    if (count != 0)
                    {
                        *(int*)self = count - 1;
                        LeaveCriticalSection(*(_RTL_CRITICAL_SECTION**)((byte*)self + 4));
                    }
                }
                while (*(int*)self != 0);
            }
        }

        internal static unsafe void DestroyComAutoCriticalSection(ATL.CComAutoCriticalSection* self)
        {
            // The critical section occupies the start of self, so self itself is passed to
            // DeleteCriticalSection.
            DeleteCriticalSection((_RTL_CRITICAL_SECTION*)self);
        }

        internal static unsafe void DestroyContainer(std.at* self)
        {
            ContainerFreeStorage((std.an*)self);
        }

        internal static unsafe ATL.CComVariant* ComVariantAssign(ATL.CComVariant* self, ATL.CComVariant* varSrc)
        {
            // Self-assignment is skipped because VariantCopy clears the destination before
            // copying, which would empty the source too.
            if (self != varSrc)
            {
                int hr = VariantCopy((tagVARIANT*)self, (tagVARIANT*)varSrc);
                if (hr < 0)
                {
                    *(short*)self = 10;
                    *(int*)((byte*)self + 8) = hr;
                    AtlThrow(hr);
                }
            }

            return self;
        }

        internal static unsafe int ComVariantCopy(ATL.CComVariant* self, tagVARIANT* pSrc)
        {
            // Unlike ComVariantAssign, this returns the HRESULT instead of throwing and has no
            // self-copy check.
            return VariantCopy((tagVARIANT*)self, pSrc);
        }

        internal static unsafe ATL.CComVariant* ComVariantInit(ATL.CComVariant* self)
        {
            VariantInit((tagVARIANT*)self);
            return self;
        }

        internal static unsafe void DestroyComVariant(ATL.CComVariant* self)
        {
            VariantClear((tagVARIANT*)self);
        }

        internal static unsafe int MatchPattern(sbyte* szString, sbyte* szPattern, int bCaseSensitive)
        {
            // Each pass takes one pattern character, uppercased with toupper when matching is
            // case-insensitive, and each case advances szString by what it consumes. The result is
            // 1 for a match and 0 otherwise.
            while (true)
            {
                sbyte c = (sbyte)(bCaseSensitive != 0 ? *szPattern : toupper(*szPattern));
                szPattern++;
                switch (c)
                {
                    case 0:
                        // The end of the pattern matches only if the string has ended too; for
                        // example "AB" against pattern "A" returns 0.
                        return (*szString == 0) ? 1 : 0;

                    case (sbyte)'#':
                        {
                            // '#' matches exactly one digit. The string character is consumed
                            // before the test, and the string's terminating 0 fails the digit
                            // test.
                            sbyte digit = *szString;
                            szString++;
                            if (_ismbcdigit((uint)digit) == 0)
                            {
                                return 0;
                            }

                            break;
                        }

                    case (sbyte)'*':
                        // '*' tries the rest of the pattern against each suffix in turn. For
                        // "*.TXT" on "A.TXT", the try at "A.TXT" fails and the one at ".TXT"
                        // succeeds. When no suffix matches, the outer loop goes on with the rest
                        // of the pattern against the empty string, so a trailing '*' matches.
                        while (*szString != 0)
                        {
                            int matched = MatchPattern(szString, szPattern, bCaseSensitive);
                            szString++;
                            if (matched != 0)
                            {
                                return 1;
                            }
                        }

                        break;

                    case (sbyte)'?':
                        {
                            // '?' matches any single character but fails once the string has
                            // ended.
                            sbyte any = *szString;
                            szString++;
                            if (any == 0)
                            {
                                return 0;
                            }

                            break;
                        }

                    case (sbyte)'[':
                        {
                            // '[' consumes one string character, case-folded like the pattern, and
                            // an ended string fails the set.
                            sbyte ch = (sbyte)(bCaseSensitive != 0 ? *szString : toupper(*szString));
                            szString++;
                            if (ch == 0)
                            {
                                return 0;
                            }

                            // prev holds the last set character and serves as the low end of a
                            // following '-' range.
                            sbyte prev = 0;
                            // For a '!' set, any listed character or range that contains ch
                            // returns 0 at once, and reaching ']' counts as a match. For example,
                            // "[!A-C]" on 'B' sets prev to 'A', reads 'C' after '-', and fails
                            // because 'B' lies in A..C.
                            if (*szPattern == '!')
                            {
                                szPattern++;
                                while (true)
                                {
                                    c = (sbyte)(bCaseSensitive != 0 ? *szPattern : toupper(*szPattern));
                                    szPattern++;
                                    if (c == 0 || c == ']')
                                    {
                                        break;
                                    }

                                    if (c == '-')
                                    {
                                        c = (sbyte)(bCaseSensitive != 0 ? *szPattern : toupper(*szPattern));
                                        if (c == 0 || c == ']')
                                        {
                                            return 0;
                                        }

                                        if (ch >= prev && ch <= c)
                                        {
                                            return 0;
                                        }
                                    }

                                    prev = c;
                                    if (ch == c)
                                    {
                                        return 0;
                                    }
                                }

                                // An unterminated negated set leaves szPattern on its 0, so the
                                // next pass returns by testing whether the string has ended.
                                if (c == 0)
                                {
                                    szPattern--;
                                }

                                break;
                            }

                            // For a plain set, the loop stops on the first character or range that
                            // contains ch. Reaching ']' with nothing matched returns 0.
                            while (true)
                            {
                                c = (sbyte)(bCaseSensitive != 0 ? *szPattern : toupper(*szPattern));
                                szPattern++;
                                if (c == 0)
                                {
                                    break;
                                }

                                if (c == ']')
                                {
                                    return 0;
                                }

                                if (c == '-')
                                {
                                    c = (sbyte)(bCaseSensitive != 0 ? *szPattern : toupper(*szPattern));
                                    if (c == 0 || c == ']')
                                    {
                                        return 0;
                                    }

                                    if (ch >= prev && ch <= c)
                                    {
                                        break;
                                    }
                                }

                                prev = c;
                                if (ch == c)
                                {
                                    break;
                                }
                            }

                            // Running off the end of an unterminated set steps back to the 0 so
                            // that the next pass sees the pattern end.
                            if (c == 0)
                            {
                                szPattern--;
                                break;
                            }

                            // After a match, the rest of the set is skipped up to and including
                            // ']', or up to the pattern's 0, which is not consumed.
                            while (c != ']')
                            {
                                c = *szPattern;
                                if (c == 0)
                                {
                                    break;
                                }

                                szPattern++;
                            }

                            break;
                        }

                    default:
                        {
                            // A literal pattern character must equal the case-folded string
                            // character. When the string has ended, its 0 never equals a nonzero
                            // pattern character, so the match fails.
                            int other = bCaseSensitive != 0 ? *szString : toupper(*szString);
                            szString++;
                            if ((sbyte)other != c)
                            {
                                return 0;
                            }

                            break;
                        }
                }
            }
        }

        internal static unsafe int AddrNodePassesBrowseFilter(CAddrNode* self, int dwBrowseFilterType)
        {
            // Filter type 1 passes nodes whose int slot 2 is nonzero, and types 2 and 3 pass nodes
            // whose slot 2 is zero. Any other filter value, including 0, rejects every node.
            if (1 == dwBrowseFilterType)
            {
                if (0 == *((int*)self + 2))
                {
                    return 0;
                }

                return 1;
            }

            if (2 == dwBrowseFilterType || 3 == dwBrowseFilterType)
            {
                if (0 == *((int*)self + 2))
                {
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// Data-type filter. A nonzero vtDataTypeFilter rejects a leaf of another VARTYPE; branches,
        /// leaves of that type and a zero (VT_EMPTY) filter pass.
        /// </summary>
        internal static unsafe int AddrNodePassesDataTypeFilter(CAddrNode* self, ushort vtDataTypeFilter)
        {
            if (0 != vtDataTypeFilter)
            {
                if (0 != *((int*)self + 2))
                {
                    return 1;
                }

                // The node's VARTYPE is read as a ushort at byte offset 12 plus the pointer size,
                // which is byte 16 when pointers are 4 bytes.
                if (vtDataTypeFilter != *(ushort*)((byte*)self + 12 + sizeof(void*)))
                {
                    return 0;
                }
            }

            return 1;
        }

        internal static unsafe int AddrSpaceBrowseToItem(CAddrSpace* self, char* szItemID, CAddrNode** cursor)
        {
            int hr = unchecked((int)0xC0040007);
            // The search starts from the root node pointer in int slot 3, not from *cursor.
            // *cursor is written only on success; otherwise the method returns 0xC0040007 and
            // leaves *cursor as it was.
            CAddrNode* node = AddrNodeFindItem(*(CAddrNode**)((int*)self + 3), szItemID);
            if (node != null)
            {
                *cursor = node;
                hr = 0;
            }

            return hr;
        }

        internal static unsafe int AddrSpaceBrowseDown(CAddrSpace* self, char* szBranch, CAddrNode** cursor)
        {
            int hr = unchecked((int)0x80004005);
            // The search starts from the current *cursor, so browsing down is relative. A missing
            // branch returns E_FAIL with *cursor unchanged.
            CAddrNode* node = AddrNodeFindBranch(*cursor, szBranch);
            if (node != null)
            {
                *cursor = node;
                hr = 0;
            }

            return hr;
        }

        internal static unsafe int BrowseAccessPaths(COPCBrowseServerAddressSpace* self, char* szItemID, IEnumString** ppIEnumString)
        {
            // A null or non-writable out pointer returns E_INVALIDARG; only 4 bytes, one 32-bit
            // pointer, are checked.
            if (ppIEnumString == null || IsBadWritePtr(ppIEnumString, 4u) != 0)
            {
                return unchecked((int)0x80070057);
            }

            *(int*)ppIEnumString = 0;
            // The out pointer is cleared first, so it stays null if the delegate fails before
            // setting it. The int in slot 9 of self is passed on.
            return AddrSpaceBrowseAccessPaths(*((int*)self + 9), szItemID, ppIEnumString);
        }

        internal static unsafe void DestroyString(std.fb* self)
        {
            // Both overloads reinterpret self as the common string layout and forward to its
            // destructor.
            DestroyString((std.cz*)self);
        }

        internal static unsafe void DestroyString(std.fc* self)
        {
            DestroyString((std.cz*)self);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ListIteratorNotEqual(std.af.ag* self, std.af.ag* _Right)
        {
            // Iterators not bound to a container, or bound to different containers, go to the CRT
            // invalid-parameter handler before the positions are compared.
            int list = *(int*)self;
            if (list == 0 || list != *(int*)_Right)
            {
                _invalid_parameter_noinfo();
            }

            // The positions are the node pointers in slot 1 of each iterator.
            return *((int*)self + 1) != *((int*)_Right + 1);
        }

        internal static unsafe uint blz(ATL.ey* self)
        {
            // Atomically increments the int in slot 6 and returns the new count, as
            // InterlockedIncrement does.
            return (uint)InterlockedIncrement((int*)self + 6);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool VectorEmpty(std.fi* self)
        {
            // The begin pointer is in slot 1 and the end in slot 2. A null begin, or a byte
            // difference that shifts down (>> 2) to zero 4-byte elements, counts as empty.
            int first = *((int*)self + 1);
            if (first == 0 || *((int*)self + 2) - first >> 2 == 0)
            {
                return true;
            }

            return false;
        }

        internal static unsafe uint bmg(ATL.fj* self)
        {
            // Atomically increments the int in slot 1 and returns the new value.
            return (uint)InterlockedIncrement((int*)self + 1);
        }

        /// <summary>
        /// Frees the heap buffer only when the pointer does not point at the inline buffer right
        /// after it, so the fixed buffer is never passed to free.
        /// </summary>
        internal static unsafe void DestroyCA2W(ATL.CA2W* self)
        {
            char* text = *(char**)self;
            if (text != (char*)((byte*)self + sizeof(void*)))
            {
                free(text);
            }
        }

        internal static unsafe char* CA2WString(ATL.CA2W* self)
        {
            return *(char**)self;
        }

        internal static unsafe uint VectorSize(std.fi* self)
        {
            // Same layout as VectorEmpty; a begin of 0x1000 and an end of 0x100C give (12 >> 2) =
            // 3. A null begin yields 0.
            int first = *((int*)self + 1);
            int size = 0;
            if (first != 0)
            {
                size = *((int*)self + 2) - first >> 2;
            }

            return (uint)size;
        }

        internal static unsafe void CA2WInit(ATL.CA2W* self, sbyte* psz, uint nCodePage)
        {
            // A null source leaves the buffer pointer null and makes no conversion, and
            // DestroyCA2W then passes that null to free.
            if (psz == null)
            {
                *(int*)self = 0;
                return;
            }

            // The length includes the terminating 0, so the converted text is terminated too.
            int length = lstrlenA(psz) + 1;
            // The first guess is one wide character per source byte, using the 128-character
            // inline buffer after the pointer whenever that is enough.
            AllocateConversionBuffer((char**)self, length, (char*)((byte*)self + sizeof(void*)), 128);
            if (0 == MultiByteToWideChar(nCodePage, 0u, psz, length, *(char**)self, length))
            {
                // 122 is ERROR_INSUFFICIENT_BUFFER. A multibyte source can need a different number
                // of wide characters than its byte count, so the size is asked for again and the
                // conversion is retried. Any other failure throws through ThrowLastWin32Error.
                if (GetLastError() == 122u)
                {
                    // A null output buffer with size 0 makes MultiByteToWideChar return the needed
                    // number of wide characters.
                    int wideLength = MultiByteToWideChar(nCodePage, 0u, psz, length, null, 0);
                    AllocateConversionBuffer((char**)self, wideLength, (char*)((byte*)self + sizeof(void*)), 128);
                    if (0 != MultiByteToWideChar(nCodePage, 0u, psz, length, *(char**)self, wideLength))
                    {
                        return;
                    }
                }

                // Reached on any first failure other than 122, or when the retry also fails.
                ThrowLastWin32Error();
            }
        }

        internal static unsafe std.fo._Node** GetLeftNodeRef(std.fo._Node* _Pnode)
        {
            // The left link is at offset 0 of a node, the right link at byte 8 and the parent at
            // byte 4 (see GetRightNodeRef and GetParentNodeRef).
            return (std.fo._Node**)_Pnode;
        }

        internal static unsafe std.fo._Node** GetRightNodeRef(std.fo._Node* _Pnode)
        {
            return (std.fo._Node**)((byte*)_Pnode + 8);
        }

        internal static unsafe std.fo._Node** GetRootNodeRef(std.ex* self)
        {
            // Reads the head node pointer at byte 4 of self and returns the address of that node's
            // byte-4 field, the same offset GetParentNodeRef uses.
            return (std.fo._Node**)(*(byte**)((byte*)self + 4) + 4);
        }

        internal static unsafe std.fi* VectorInit(std.fi* self)
        {
            *((int*)self + 1) = 0;
            *((int*)self + 2) = 0;
            *((int*)self + 3) = 0;
            return self;
        }

        /// <summary>
        /// Fills _Count pointer slots with *_Val and returns the position just after them. For
        /// example, _Count 3 returns _Ptr plus three pointers.
        /// </summary>
        internal static unsafe char** FillPointers(std.fi* self, char** _Ptr, uint _Count, char** _Val)
        {
            char** slot = _Ptr;
            if (0u < _Count)
            {
                uint remaining = _Count;
                do
                {
                    *slot = *_Val;
                    remaining -= 1u;
                    slot = (char**)((byte*)slot + sizeof(void*));
                }
                while (remaining > 0u);
            }

            // The result is computed from _Count directly, so _Count 0 returns _Ptr itself.
            return (char**)((byte*)_Ptr + _Count * (uint)sizeof(void*));
        }

        internal static unsafe sbyte* GetNodeColorRef(std.fo._Node* _Pnode)
        {
            return (sbyte*)_Pnode + 44;
        }

        internal static unsafe std.fo._Node** GetParentNodeRef(std.fo._Node* _Pnode)
        {
            return (std.fo._Node**)((byte*)_Pnode + 4);
        }

        internal static unsafe void AllocatorDeallocate(std.fq* self, std.fo._Node* _Ptr, uint count)
        {
            delete(_Ptr);
        }

        internal static unsafe void AllocatorDeallocate(std.fr* self, char** _Ptr, uint count)
        {
            delete(_Ptr);
        }

        internal static unsafe void TreeEraseSubtree(std.ex* self, std.fo._Node* _Rootnode)
        {
            std.fo._Node* node = _Rootnode;
            // A nonzero byte at offset 45 marks a node that ends the walk, so a subtree rooted at
            // such a node erases nothing.
            if (*((sbyte*)_Rootnode + 45) == 0)
            {
                // The allocator object sits at byte offset 1 of self.
                var allocator = (std.fq*)((byte*)self + 1);
                do
                {
                    // Right subtrees are erased recursively and left links iteratively, so the
                    // recursion depth grows only along right links.
                    TreeEraseSubtree(self, *(std.fo._Node**)((byte*)node + 8));
                    // The left link is read before the node is freed, because it cannot be read
                    // afterwards.
                    node = *(std.fo._Node**)node;
                    // Destroys the node's string at byte 12 first, then releases the node itself.
                    AllocatorDestroy(allocator, _Rootnode);
                    delete(_Rootnode);
                    _Rootnode = node;
                }
                while (*((sbyte*)node + 45) == 0);
            }
        }

        internal static unsafe void AllocatorDestroy(std.fq* self, std.fo._Node* _Ptr)
        {
            DestroyString((std.cz*)((byte*)_Ptr + 12));
        }

        internal static unsafe int IsBadOutPointer(char** ptr)
        {
            int result;
            // Returns 1 for a null or non-writable pointer and 0 for one that can be written. Only
            // 4 bytes are checked.
            if (ptr != null && IsBadWritePtr(ptr, 4u) == 0)
            {
                result = 0;
            }
            else
            {
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Points *ppBuff at a buffer that holds nLength wide characters. It uses the fixed buffer
        /// when nLength is at most nFixedBufferLength, and otherwise allocates zeroed heap memory
        /// or grows the current heap block. Bad arguments and allocation failure throw through AtlThrow.
        /// </summary>
        internal static unsafe void AllocateConversionBuffer(char** ppBuff, int nLength, char* pszFixedBuffer, int nFixedBufferLength)
        {
            if (ppBuff == null)
            {
                AtlThrow(unchecked((int)0x80070057));
            }

            if (nLength < 0)
            {
                AtlThrow(unchecked((int)0x80070057));
            }

            if (pszFixedBuffer == null)
            {
                AtlThrow(unchecked((int)0x80070057));
            }

            // The current buffer is heap memory here. A larger request grows it with _recalloc,
            // which keeps its contents, while a small one frees it and returns to the fixed
            // buffer.
            if (*ppBuff != pszFixedBuffer)
            {
                if (nLength > nFixedBufferLength)
                {
                    char* grown = (char*)_recalloc(*ppBuff, (uint)nLength, 2u);
                    if (grown == null)
                    {
                        AtlThrow(unchecked((int)0x8007000E));
                    }

                    *ppBuff = grown;
                }
                else
                {
                    free(*ppBuff);
                    *ppBuff = pszFixedBuffer;
                }
            }
            else if (nLength > nFixedBufferLength)
            {
                *ppBuff = (char*)calloc((uint)nLength, 2u);
            }
            else
            {
                *ppBuff = pszFixedBuffer;
            }

            // This catches a failed calloc; the _recalloc path has already checked its result.
            if (*ppBuff == null)
            {
                AtlThrow(unchecked((int)0x8007000E));
            }
        }

        internal static unsafe char** CopyForward(std.fi* self, char** _First, char** _Last, char** _Ptr)
        {
            // The range is counted in 4-byte pointers. memmove_s handles overlap, and the returned
            // end is _Ptr plus count elements, so 3 elements give _Ptr plus 12 bytes.
            int count = (int)((byte*)_Last - (byte*)_First >> 2);
            int bytes = count * 4;
            char** end = (char**)((byte*)_Ptr + bytes);
            if (count > 0)
            {
                memmove_s(_Ptr, (uint)bytes, _First, (uint)bytes);
            }

            return end;
        }

        internal static unsafe char** CopyBackward(char** _First, char** _Last, char** _Dest)
        {
            // _Dest is the end of the target area. The block is copied to end there, overlap
            // allowed, and its start is returned.
            int count = (int)((byte*)_Last - (byte*)_First >> 2);
            int bytes = count * 4;
            char** start = (char**)((byte*)_Dest - bytes);
            if (count > 0)
            {
                memmove_s(start, (uint)bytes, _First, (uint)bytes);
            }

            return start;
        }

        /// <summary>
        /// Median-of-three pivot choice. Ranges of more than 40 elements use a median of three
        /// medians, each taken over elements step apart; for 81 elements step is 10.
        /// </summary>
        internal static unsafe void MedianPivot(char** _First, char** _Mid, char** _Last, LPOLESTRLessThan _Pred)
        {
            int count = (int)(((byte*)_Last - (byte*)_First) / sizeof(void*));
            if (40 < count)
            {
                // step is (count + 1) / 8, so each of the three outer medians looks at elements
                // step apart.
                uint step = (uint)((count + 1) / 8);
                char** low = (char**)((byte*)_First + step * sizeof(void*));
                MedianOfThree(_First, low, (char**)((byte*)_First + step * 2 * sizeof(void*)), _Pred);
                MedianOfThree((char**)((byte*)_Mid - step * sizeof(void*)), _Mid, (char**)((byte*)_Mid + step * sizeof(void*)), _Pred);
                char** high = (char**)((byte*)_Last - step * sizeof(void*));
                MedianOfThree((char**)((byte*)_Last - step * 2 * sizeof(void*)), high, _Last, _Pred);
                // The median of the three local medians ends up at _Mid.
                MedianOfThree(low, _Mid, high, _Pred);
            }
            else
            {
                // Ranges of 40 or fewer elements take one median of first, middle and last.
                MedianOfThree(_First, _Mid, _Last, _Pred);
            }
        }

        /// <summary>
        /// Builds a heap by sifting down every parent index, going from count/2 - 1 down to 0.
        /// </summary>
        internal static unsafe void MakeHeap(char** _First, char** _Last, LPOLESTRLessThan _Pred, int* distanceTag, char** valueTag)
        {
            int count = (int)(((byte*)_Last - (byte*)_First) / sizeof(void*));
            // Parents run from count / 2 - 1 down to 0; for 7 elements that is indices 2, 1 and 0.
            int i = count / 2;
            if (0 < i)
            {
                do
                {
                    i--;
                    // Each call sifts the current value at index i down within the whole count.
                    AdjustHeap(_First, i, count, _First[i], _Pred);
                }
                while (i > 0);
            }
        }

        /// <summary>
        /// Heap sort phase: swaps the root into the last place, shrinks the heap by one element (one
        /// pointer) and sifts the moved value down, until only one element is left.
        /// </summary>
        internal static unsafe void SortHeap(char** _First, char** _Last, LPOLESTRLessThan _Pred)
        {
            int bytes = (int)((byte*)_Last - (byte*)_First);
            int count = bytes / sizeof(void*);
            if (count <= 1)
            {
                return;
            }

            int heapBytes = bytes;
            do
            {
                if (1 < count)
                {
                    // The last slot of the current heap takes the root, and its old value is
                    // sifted down from index 0.
                    char** last = (char**)((byte*)_First + heapBytes - sizeof(void*));
                    char* value = *last;
                    *last = *_First;
                    // The heap size passed excludes the slot that now holds the old root, so 4
                    // elements take three passes.
                    AdjustHeap(_First, 0, (heapBytes - sizeof(void*)) / sizeof(void*), value, _Pred);
                }

                heapBytes -= sizeof(void*);
                count = heapBytes / sizeof(void*);
            }
            while (1 < count);
        }

        internal static unsafe void Rotate(char** _First, char** _Mid, char** _Last, int* distanceTag, char** valueTag)
        {
            int shift = (int)(((byte*)_Mid - (byte*)_First) / sizeof(void*));
            int count = (int)(((byte*)_Last - (byte*)_First) / sizeof(void*));
            // Euclid's algorithm gives the gcd of count and shift, which is the number of
            // independent cycles; count 6 with shift 4 gives 2 cycles of 3 elements.
            int cycles = count;
            int i = shift;
            if (shift != 0)
            {
                do
                {
                    int rest = cycles % i;
                    cycles = i;
                    i = rest;
                }
                while (i != 0);
            }

            // A shift of 0, or one equal to the count, gives a gcd equal to the count, and the
            // range is left as it is.
            if (cycles >= count || 0 >= cycles)
            {
                return;
            }

            char** start = (char**)((byte*)_First + cycles * sizeof(void*));
            while (true)
            {
                // Each pass holds one element, pulls the element shift positions ahead into the
                // hole repeatedly, and drops the held value into the last hole once the cycle
                // returns to start.
                char** hole = start;
                char* held = *start;
                char** after = (char**)((byte*)start + shift * sizeof(void*));
                char** next = (after == _Last) ? _First : after;
                if (next != start)
                {
                    while (true)
                    {
                        *hole = *next;
                        hole = next;
                        int toEnd = (int)(((byte*)_Last - (byte*)next) / sizeof(void*));
                        // Wraps past _Last to the front. For count 6 and shift 4 at index 3, toEnd
                        // is 3, so next becomes index 1.
                        next = (shift >= toEnd) ? (char**)((byte*)_First + (shift - toEnd) * sizeof(void*)) : (char**)((byte*)next + shift * sizeof(void*));
                        if (next == start)
                        {
                            break;
                        }
                    }
                }

                *hole = held;
                cycles--;
                start = (char**)((byte*)start - sizeof(void*));
                if (cycles <= 0)
                {
                    break;
                }
            }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool OleStrLessThan(LPOLESTRLessThan* self, char* pXStr, char* pYStr)
        {
            char* y = pYStr;
            // Characters are compared as signed 16-bit values, so code units of 0x8000 and above
            // sort below ASCII.
            short xChar = *(short*)pXStr;
            short yChar = *(short*)pYStr;
            if (xChar >= yChar)
            {
                // The x character is read through a fixed offset from y, so only y has to advance.
                int xOffset = (int)((byte*)pXStr - (byte*)pYStr);
                do
                {
                    // Equal strings end with both characters 0 and return false. A proper prefix
                    // returns true, as with "AB" against "ABC", where 0 is less than 'C'.
                    if (xChar > yChar || xChar == 0)
                    {
                        return false;
                    }

                    y++;
                    xChar = *(short*)((byte*)y + xOffset);
                    yChar = *(short*)y;
                }
                while (xChar >= yChar);
            }

            return true;
        }

        /// <summary>
        /// Placement form of delete; it has nothing to release.
        /// </summary>
        internal static unsafe void delete(void* memory, void* place)
        {
        }

        /// <summary>
        /// Turns the last Win32 error into an HRESULT with HRESULT_FROM_WIN32; for example 5
        /// becomes 0x80070005. A value that is 0, or already negative, is passed on as it is. It
        /// then throws through AtlThrow.
        /// </summary>
        internal static unsafe void ThrowLastWin32Error()
        {
            uint lastError = GetLastError();
            uint hr;
            if ((int)lastError > 0)
            {
                // Keeps the low 16 bits of the error and adds the Win32 facility and the failure
                // bit.
                hr = (lastError & 0xFFFFu) | 0x80070000u;
            }
            else
            {
                hr = lastError;
            }

            AtlThrow((int)hr);
        }

        internal static unsafe void bow(ATL.bc* self)
        {
            // The critical section starts at byte 4 of self, and the byte at offset 24 inside it
            // records that the section was initialized.
            ATL.CComAutoDeleteCriticalSection* section = (ATL.CComAutoDeleteCriticalSection*)((byte*)self + 4);
            byte* deleteFlag = (byte*)section + 24;
            // The flag is cleared before DeleteCriticalSection, so a second call does nothing.
            if (*deleteFlag != 0)
            {
                *deleteFlag = 0;
                DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
            }
        }

        internal static unsafe void DestroyComAutoDeleteCriticalSection(ATL.CComAutoDeleteCriticalSection* self)
        {
            // Same flag rule as above, applied to a critical section at the start of self.
            byte* deleteFlag = (byte*)self + 24;
            if (*deleteFlag != 0)
            {
                *deleteFlag = 0;
                DeleteCriticalSection((_RTL_CRITICAL_SECTION*)self);
            }
        }

        internal static unsafe void DestroyBrowseServerAddressSpace(COPCBrowseServerAddressSpace* self)
        {
            // The section ends up at byte 8 of a non-null self, 4 bytes for the inner object plus
            // 4 for the section.
            COPCBrowseServerAddressSpace* browser = (self != null) ? (COPCBrowseServerAddressSpace*)((byte*)self + 4) : null;
            ATL.CComAutoDeleteCriticalSection* section = (ATL.CComAutoDeleteCriticalSection*)((byte*)browser + 4);
            byte* deleteFlag = (byte*)section + 24;
            if (*deleteFlag != 0)
            {
                *deleteFlag = 0;
                DeleteCriticalSection((_RTL_CRITICAL_SECTION*)section);
            }
        }

        internal static unsafe int DuplicateTaskMemString(char** p1, char** p2)
        {
            // A null argument throws E_FAIL through AtlThrow instead of returning an error code.
            if (p1 == null || p2 == null)
            {
                AtlThrow(unchecked((int)0x80004005));
            }

            void* copy = null;
            int hr = 0;
            // Includes the terminating 0, and the byte size is computed as a 64-bit value so that
            // a count over 4 GB skips the allocation.
            uint count = (uint)(lstrlenW(*p2) + 1);
            ulong bytes = count * 2uL;
            if (bytes <= 4294967295uL)
            {
                copy = CoTaskMemAlloc((uint)bytes);
            }

            *p1 = (char*)copy;
            if (copy == null)
            {
                hr = unchecked((int)0x8007000E);
            }
            else if (0 != memcpy_s(copy, count << 1, *p2, (uint)(lstrlenW(*p2) * 2 + 2)))
            {
                hr = unchecked((int)0x80004005);
            }

            return hr;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ocscpy_s(char* dest, uint maxSize, char* src)
        {
            int length = lstrlenW(src);
            // maxSize is in wide characters and is turned into bytes. The result is true only when
            // the whole string and its terminator fit; maxSize 4 with "ABCD" needs 10 bytes, more
            // than the 8 available.
            return 0 == memcpy_s(dest, maxSize * 2u, src, (uint)(length * 2 + 2));
        }

        internal static unsafe int InlineIsEqualUnknown(_GUID* rguid1)
        {
            int result;
            // Compares the four 32-bit words with the IUnknown interface ID, whose words are 0, 0,
            // 0xC0 and 0x46000000.
            if (*(int*)rguid1 == 0 && *((int*)rguid1 + 1) == 0 && *((int*)rguid1 + 2) == 0xC0 && *((int*)rguid1 + 3) == 0x46000000)
            {
                result = 1;
            }
            else
            {
                result = 0;
            }

            return result;
        }

        internal static unsafe int InlineIsEqualGUID(_GUID* rguid1, _GUID* rguid2)
        {
            int result;
            // Compares the two GUIDs as four 32-bit words, all 16 bytes.
            if (*(int*)rguid1 == *(int*)rguid2 && *((int*)rguid1 + 1) == *((int*)rguid2 + 1) && *((int*)rguid1 + 2) == *((int*)rguid2 + 2) && *((int*)rguid1 + 3) == *((int*)rguid2 + 3))
            {
                result = 1;
            }
            else
            {
                result = 0;
            }

            return result;
        }

        internal static unsafe void AllocatorDeallocate(std.gm* self, std.gl._Node* _Ptr, uint count)
        {
            delete(_Ptr);
        }

        internal static unsafe uint AddrNodeGetAccessRights(CAddrNode* self)
        {
            // Reads the 32-bit rights value at byte 8 plus half the pointer size in shorts, which
            // is byte 12 with 4-byte pointers.
            return *(uint*)((short*)self + 4 + sizeof(void*) / 2);
        }

        /// <summary>
        /// Stores the upper and lower limits and sets the flag at int offset 12. That flag tells
        /// the getter CanOpenDataGetLimits that the limits are valid.
        /// </summary>
        internal static unsafe void AnalDataSetLimits(COPCAnalData* self, float uI, float uA)
        {
            *((float*)self + 13) = uA;
            *((float*)self + 14) = uI;
            *((int*)self + 12) = 1;
        }

        /// <summary>
        /// Sets the type word to vtSrc as given and writes the double at byte 8, the value field,
        /// without checking that the two agree.
        /// </summary>
        internal static unsafe ATL.CComVariant* ComVariantInit(ATL.CComVariant* self, double dblSrc, ushort vtSrc)
        {
            *(ushort*)self = vtSrc;
            *((double*)self + 1) = dblSrc;
            return self;
        }

        internal static unsafe int bpn(CExpression* self)
        {
            // Returns int slot 13 as stored.
            return *((int*)self + 13);
        }

        internal static unsafe void Destroy404Data(CCanOpen404Data* self)
        {
            // The derived data types here and below share the base layout and simply run the base
            // destructor.
            DestroyCanOpenData((CCanOpenData*)self);
        }

        internal static unsafe void Destroy401Data(CCanOpen401Data* self)
        {
            DestroyCanOpenData((CCanOpenData*)self);
        }

        internal static unsafe int CanOpenDataHasLimits(CCanOpenData* self)
        {
            // Returns the limits flag in slot 12, the one AnalDataSetLimits sets to 1.
            return *((int*)self + 12);
        }

        /// <summary>
        /// Stores the flag as one byte at byte 36 (int slot 9); bpv below uses byte 44 (slot 11).
        /// </summary>
        internal static unsafe void bpu(CCanOpenData* self, [MarshalAs(UnmanagedType.U1)] bool status)
        {
            *(bool*)((int*)self + 9) = status;
        }

        internal static unsafe void bpv(CCanOpenData* self, [MarshalAs(UnmanagedType.U1)] bool status)
        {
            *(bool*)((int*)self + 11) = status;
        }

        internal static unsafe void CanOpenDataGetLimits(CCanOpenData* self, float* uI, float* uA)
        {
            // Only a flag of exactly 1 counts as set; any other value writes 0 to both outputs, so
            // callers never see stale limits.
            if (*((int*)self + 12) == 1)
            {
                *uA = *((float*)self + 13);
                *uI = *((float*)self + 14);
            }
            else
            {
                *uA = 0f;
                *uI = 0f;
            }
        }

        internal static unsafe void DestroyS2BData(CCanOpenS2BData* self)
        {
            DestroyCanOpenData((CCanOpenData*)self);
        }

        internal static unsafe short Canopen401DataGetCob(CCanOpen401Data* self)
        {
            // Reads the short at byte 120, int slot 30, of the object.
            return *(short*)((int*)self + 30);
        }

        internal static unsafe void DestroyLmbData(CLMBData* self)
        {
            DestroyCanOpenData((CCanOpenData*)self);
        }

        internal static unsafe std.gt._Node** GetRootNodeRef(std.gs* self)
        {
            // Same head-then-parent-slot lookup as the other GetRootNodeRef, applied to a
            // different tree type.
            return (std.gt._Node**)(*(byte**)((byte*)self + 4) + 4);
        }

        internal static unsafe std.gt._Node** GetParentNodeRef(std.gt._Node* _Pnode)
        {
            // The parent link is at byte 4 here too, matching the other node type.
            return (std.gt._Node**)((byte*)_Pnode + 4);
        }
    }

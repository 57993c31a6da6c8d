using System.Runtime.InteropServices;

internal partial class Module1
    {
        internal static unsafe int bhy(CReadTransaction* h)
        {
            return csr(*((int*)h + 5), (uint)*((int*)h + 6), *((int*)h + 8), (uint)*((int*)h + 9), *((int*)h + 10), (uint)*((int*)h + 4));
        }

        internal static unsafe int bhz(CReadTransaction* h)
        {
            return 0;
        }

        internal static unsafe int bie(CRead2Transaction* h)
        {
            return css(*((int*)h + 5), (uint)*((int*)h + 4), (uint)*((int*)h + 8), *((int*)h + 9));
        }

        internal static unsafe int bif(CRead2Transaction* h)
        {
            return 0;
        }

        internal static unsafe int bil(CWriteTransaction* h)
        {
            return cst(*((int*)h + 5), (uint)*((int*)h + 6), (uint)*((int*)h + 8), *((int*)h + 9), *((int*)h + 10), (uint)*((int*)h + 4));
        }

        internal static unsafe int bim(CWriteTransaction* h)
        {
            return 0;
        }

        internal static unsafe int bir(CWrite2Transaction* h)
        {
            return csu(*((int*)h + 5), (uint)*((int*)h + 4), (uint)*((int*)h + 8), *((int*)h + 9), *((int*)h + 10));
        }

        internal static unsafe int bis(CWrite2Transaction* h)
        {
            return 0;
        }

        internal static unsafe int biv(CRefreshTransaction* h, uint dwTransactionID, COPCGroup* pOPCGroup, uint dwConnection, int dwSource)
        {
            int result = bhs((CTransaction*)h, dwTransactionID, pOPCGroup, dwConnection);
            *((int*)h + 8) = dwSource;
            return result;
        }

        internal static unsafe int bix(CRefreshTransaction* h)
        {
            return csv(*((int*)h + 5), (uint)*((int*)h + 6), *((int*)h + 8), (uint)*((int*)h + 4));
        }

        internal static unsafe int biy(CRefreshTransaction* h)
        {
            return 0;
        }

        internal static unsafe int bjb(CRefresh2Transaction* h, uint dwTransactionID, COPCGroup* pOPCGroup, uint dwConnection, int dwSource)
        {
            int result = bhs((CTransaction*)h, dwTransactionID, pOPCGroup, dwConnection);
            *((int*)h + 9) = dwSource;
            return result;
        }

        internal static unsafe int bjd(CRefresh2Transaction* h)
        {
            return csw(*((int*)h + 5), *((int*)h + 9), (uint)*((int*)h + 4));
        }

        internal static unsafe int bje(CRefresh2Transaction* h)
        {
            return 0;
        }

        internal static unsafe CTransaction* bjg(CTransactionQueue* h)
        {
            uint num = 0u;
            void** ptr = (void**)((byte*)h + 44);
            // Waits on two handles stored from byte offset 44 with an infinite timeout. Index 0
            // signalled means return null; index 1 means a request is ready to dequeue.
            num = WaitForMultipleObjects(2u, ptr, 0, uint.MaxValue);
            if (num != 0)
            {
                while (true)
                {
                    if (num == 1)
                    {
                        break;
                    }
                    // Any other wait result, such as WAIT_FAILED or an abandoned handle, stops in
                    // the debugger and then waits again. A later index 0 still returns null.
                    DebugBreak();
                    num = WaitForMultipleObjects(2u, ptr, 0, uint.MaxValue);
                    if (num == 0)
                    {
                        return null;
                    }
                }

                // Only reached once index 1 was returned by the wait, so the dequeue runs only
                // when the second handle signalled.
                return bjh(h);
            }

            return null;
        }

        internal static unsafe sbyte* bju(std.logic_error* h)
        {
            return dhs((std.cz*)((byte*)h + 12));
        }

        internal static unsafe int bka(ATL.CComCriticalSection* h)
        {
            int num = -2147467259;
            try
            {
                InitializeCriticalSection((_RTL_CRITICAL_SECTION*)h);
                num = 0;
            }
            catch when (-1073741801 == Marshal.GetExceptionCode())
            {
                num = -2147024882;
            }

            return num;
        }

        internal static unsafe void bkb(CUpdateQueueElem* h)
        {
        }

        internal static unsafe void bkd(std.bb* h, std.ay._Node* _Ptr, uint count)
        {
            delete((void*)_Ptr);
        }

        internal static unsafe int bki(CCriticalSection* h, uint dwTimeout)
        {
            EnterCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)h + 4));
            return 1;
        }

        internal static unsafe int bkj(CCriticalSection* h)
        {
            LeaveCriticalSection((_RTL_CRITICAL_SECTION*)((byte*)h + 4));
            return 1;
        }

        internal static unsafe uint bko(void* h)
        {
            bjl((CAsyncIOMgr*)h);
            return 0u;
        }

        internal static unsafe void bkp(du* h)
        {
            if (*(int*)h != 0)
            {
                do
                {
                    int num = *(int*)h;
                    if (num != 0)
                    {
                        *(int*)h = num - 1;
                        LeaveCriticalSection(*(_RTL_CRITICAL_SECTION**)((byte*)h + 4));
                    }
                }
                while (*(int*)h != 0);
            }
        }

        internal static unsafe void bkq(ATL.CComAutoCriticalSection* h)
        {
            DeleteCriticalSection((_RTL_CRITICAL_SECTION*)h);
        }

        internal static unsafe void bkr(std.at* h)
        {
            bke((std.an*)h);
        }

        internal static unsafe ATL.CComVariant* bks(ATL.CComVariant* h, ATL.CComVariant* varSrc)
        {
            if (h != varSrc)
            {
                int num = VariantCopy((tagVARIANT*)h, (tagVARIANT*)varSrc);
                if (num < 0)
                {
                    *(short*)h = 10;
                    *(int*)((byte*)h + 8) = num;
                    bkc(num);
                }
            }

            return h;
        }

        internal static unsafe int bkt(ATL.CComVariant* h, tagVARIANT* pSrc)
        {
            return VariantCopy((tagVARIANT*)h, pSrc);
        }

        internal static unsafe ATL.CComVariant* bku(ATL.CComVariant* h)
        {
            VariantInit((tagVARIANT*)h);
            return h;
        }

        internal static unsafe void bkv(ATL.CComVariant* h)
        {
            VariantClear((tagVARIANT*)h);
        }

        /// <summary>
        /// Matches a NUL-terminated string against a wildcard pattern. '#' takes one digit, '?' any
        /// one character, '*' any run of characters, '[...]' a set with ranges and '!' negation;
        /// other characters must be equal. Returns 1 on a match, else 0. When bCaseSensitive is 0
        /// both sides go through toupper, so "abc" matches "A?C".
        /// </summary>
        internal static unsafe int MatchPattern(sbyte* szString, sbyte* szPattern, int bCaseSensitive)
        {
            while (true)
            {
                sbyte c = (sbyte)(bCaseSensitive != 0 ? *szPattern : toupper(*szPattern));
                szPattern++;
                switch (c)
                {
                    case 0:
                        // End of pattern matches only if the string is used up too, so "ab"
                        // against "a" fails.
                        return (*szString == 0) ? 1 : 0;

                    case (sbyte)'#':
                        {
                            sbyte digit = *szString;
                            szString++;
                            if (_ismbcdigit((uint)digit) == 0)
                            {
                                return 0;
                            }

                            break;
                        }

                    case (sbyte)'*':
                        // Tries the rest of the pattern at each later position of the string, one
                        // recursive call per character. A long run of '*' against a long name can
                        // cost a lot of time.
                        while (*szString != 0)
                        {
                            int matched = MatchPattern(szString, szPattern, bCaseSensitive);
                            szString++;
                            if (matched != 0)
                            {
                                return 1;
                            }
                        }

                        // The string is used up here, so the loop goes on with an empty string. A
                        // trailing '*' then hits the NUL case and matches, so "ab*" matches "ab".
                        break;

                    case (sbyte)'?':
                        {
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
                            // A set always takes exactly one character, so an empty string never
                            // matches "[a]".
                            sbyte ch = (sbyte)(bCaseSensitive != 0 ? *szString : toupper(*szString));
                            szString++;
                            if (ch == 0)
                            {
                                return 0;
                            }

                            // prev holds the last set character seen, which becomes the lower end
                            // of a range. In "[a-c]", 'b' is tested as 'a' <= 'b' <= 'c'.
                            sbyte prev = 0;
                            if (*szPattern == '!')
                            {
                                szPattern++;
                                // With a negated set, any hit ends the whole match with 0;
                                // reaching ']' or the end of the pattern counts as a match.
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
                                        // A '-' that ends the set, as in "[a-]", fails the whole
                                        // match instead of standing as a literal.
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

                                if (c == 0)
                                {
                                    szPattern--;
                                }

                                break;
                            }

                            while (true)
                            {
                                c = (sbyte)(bCaseSensitive != 0 ? *szPattern : toupper(*szPattern));
                                szPattern++;
                                if (c == 0)
                                {
                                    break;
                                }

                                // Reaching ']' with no member matched means the character is not
                                // in the set.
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

                            // A set cut off by the end of the pattern is still a match, because
                            // the next turn reads NUL from the pattern.
                            if (c == 0)
                            {
                                szPattern--;
                                break;
                            }

                            // After a hit, skips the rest of the set up to and including ']' so
                            // the outer loop goes on after the set.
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

        /// <summary>
        /// Browse-type filter on a node, using the field at int offset 2. Type 1 accepts a node
        /// only when that field is nonzero. Types 2 and 3 accept it only when the field is 0. Any
        /// other type rejects every node.
        /// </summary>
        internal static unsafe int bla(CAddrNode* h, int dwBrowseFilterType)
        {
            if (1 == dwBrowseFilterType)
            {
                if (0 == *((int*)h + 2))
                {
                    return 0;
                }

                return 1;
            }

            if (2 == dwBrowseFilterType || 3 == dwBrowseFilterType)
            {
                if (0 == *((int*)h + 2))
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
        internal static unsafe int blc(CAddrNode* h, ushort vtDataTypeFilter)
        {
            if (0 != vtDataTypeFilter)
            {
                if (0 != *((int*)h + 2))
                {
                    return 1;
                }

                if (vtDataTypeFilter != *(ushort*)((byte*)h + 12 + sizeof(void*)))
                {
                    return 0;
                }
            }

            return 1;
        }

        /// <summary>
        /// Looks up an item ID and moves the cursor to it. If nothing is found the cursor is left
        /// as it was and the error HRESULT is returned.
        /// </summary>
        internal static unsafe int blh(CAddrSpace* h, char* szItemID, CAddrNode** cursor)
        {
            int result = -1073479673;
            CAddrNode* ptr = ble(*(CAddrNode**)((int*)h + 3), szItemID);
            if (ptr != null)
            {
                *cursor = ptr;
                result = 0;
            }

            return result;
        }

        /// <summary>
        /// Moves the cursor into the named branch below the current cursor node. On failure the
        /// cursor is left unchanged and E_FAIL is returned.
        /// </summary>
        internal static unsafe int blj(CAddrSpace* h, char* szBranch, CAddrNode** cursor)
        {
            int result = -2147467259;
            CAddrNode* ptr = bky(*cursor, szBranch);
            if (ptr != null)
            {
                *cursor = ptr;
                result = 0;
            }

            return result;
        }

        internal static unsafe int blr(COPCBrowseServerAddressSpace* h, char* szItemID, IEnumString** ppIEnumString)
        {
            // Rejects a null or non-writable out pointer with E_INVALIDARG before anything is
            // written, so the caller's pointer is only cleared when it can be written.
            if (ppIEnumString == null || IsBadWritePtr(ppIEnumString, 4u) != 0)
            {
                return -2147024809;
            }

            *(int*)ppIEnumString = 0;
            return bll(*((int*)h + 9), szItemID, ppIEnumString);
        }

        internal static unsafe void blt(std.fb* h)
        {
            dhr((std.cz*)h);
        }

        internal static unsafe void blu(std.fc* h)
        {
            dhr((std.cz*)h);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool blw(std.af.ag* h, std.af.ag* _Right)
        {
            // Debug iterator check: both iterators must belong to the same nonzero container,
            // otherwise the CRT invalid-parameter handler runs.
            uint num = (uint)*(int*)h;
            if (num == 0 || (int)num != *(int*)_Right)
            {
                _invalid_parameter_noinfo();
            }

            return ((((*((int*)h + 1) == *((int*)_Right + 1)) ? 1u : 0u) ^ 1) & 1) != 0;
        }

        internal static unsafe uint blz(ATL.ey* h)
        {
            return (uint)InterlockedIncrement((int*)h + 6);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool bme(std.fi* h)
        {
            uint num = (uint)*((int*)h + 1);
            // The vector is empty when it has no buffer, or when last minus first is 0. The
            // difference is in bytes, and >> 2 turns it into 4-byte elements.
            if (num == 0 || *((int*)h + 2) - (int)num >> 2 == 0)
            {
                return true;
            }

            return false;
        }

        internal static unsafe uint bmg(ATL.fj* h)
        {
            return (uint)InterlockedIncrement((int*)h + 1);
        }

        /// <summary>
        /// Frees the heap buffer only when the pointer does not point at the inline buffer at
        /// offset 4, so the fixed buffer is never passed to free.
        /// </summary>
        internal static unsafe void bmk(ATL.fk* h)
        {
            char* ptr = *(char**)h;
            if (ptr != (char*)((byte*)h + sizeof(void*)))
            {
                free(ptr);
            }
        }

        internal static unsafe char* bml(ATL.fk* h)
        {
            return *(char**)h;
        }

        internal static unsafe uint bms(std.fi* h)
        {
            uint num = (uint)*((int*)h + 1);
            int result = 0;
            if (num != 0)
            {
                result = *((int*)h + 2) - (int)num >> 2;
            }

            return (uint)result;
        }

        /// <summary>
        /// Converts an ANSI string in the given code page into a wide buffer. It uses the inline
        /// buffer of 128 characters when the string fits and the heap when it doesn't. A null input
        /// leaves a null pointer. The length counts the terminator, so "abc" asks for 4 characters.
        /// </summary>
        internal static unsafe void bmu(ATL.fk* h, sbyte* psz, uint nCodePage)
        {
            if (psz == null)
            {
                *(int*)h = 0;
                return;
            }

            int num = lstrlenA(psz) + 1;
            boc((char**)h, num, (char*)((byte*)h + sizeof(void*)), 128);
            if (0 == MultiByteToWideChar(nCodePage, 0u, psz, num, *(char**)h, num))
            {
                // 122 is ERROR_INSUFFICIENT_BUFFER. A multibyte source can need a different number
                // of wide characters than its byte count, so the size is asked for again and the
                // conversion is retried. Any other failure throws through bov.
                if (GetLastError() == 122u)
                {
                    int num2 = MultiByteToWideChar(nCodePage, 0u, psz, num, null, 0);
                    boc((char**)h, num2, (char*)((byte*)h + sizeof(void*)), 128);
                    if (0 != MultiByteToWideChar(nCodePage, 0u, psz, num, *(char**)h, num2))
                    {
                        return;
                    }
                }

                bov();
            }
        }

        internal static unsafe std.fo._Node** bmv(std.fo._Node* _Pnode)
        {
            return (std.fo._Node**)_Pnode;
        }

        internal static unsafe std.fo._Node** bmw(std.fo._Node* _Pnode)
        {
            return (std.fo._Node**)((byte*)_Pnode + 8);
        }

        internal static unsafe std.fo._Node** bmy(std.ex* h)
        {
            return (std.fo._Node**)(*(byte**)((byte*)h + 4) + 4);
        }

        internal static unsafe std.fi* bmz(std.fi* h)
        {
            *((int*)h + 1) = 0;
            *((int*)h + 2) = 0;
            *((int*)h + 3) = 0;
            return h;
        }

        /// <summary>
        /// Fills _Count pointer slots with *_Val and returns the position just after them. For
        /// example, _Count 3 returns _Ptr plus 12 bytes.
        /// </summary>
        internal static unsafe char** bnb(std.fi* h, char** _Ptr, uint _Count, char** _Val)
        {
            char** ptr = _Ptr;
            if (0u < _Count)
            {
                uint num = _Count;
                do
                {
                    *(nint*)ptr = *(nint*)_Val;
                    num -= 1u;
                    ptr = (char**)((byte*)ptr + sizeof(void*));
                }
                while (num > 0u);
            }

            return (char**)((byte*)_Ptr + _Count * (uint)sizeof(void*));
        }

        internal static unsafe sbyte* bnc(std.fo._Node* _Pnode)
        {
            return (sbyte*)_Pnode + 44;
        }

        internal static unsafe std.fo._Node** bnd(std.fo._Node* _Pnode)
        {
            return (std.fo._Node**)((byte*)_Pnode + 4);
        }

        internal static unsafe void bni(std.fq* h, std.fo._Node* _Ptr, uint count)
        {
            delete((void*)_Ptr);
        }

        internal static unsafe void bnn(std.fr* h, char** _Ptr, uint count)
        {
            delete((void*)_Ptr);
        }

        /// <summary>
        /// Frees a subtree: recurses into the child at offset 8, then walks to the child at offset
        /// 0, freeing each node after its string is destroyed. Byte 45 marks the sentinel node,
        /// which is never freed.
        /// </summary>
        internal static unsafe void bnp(std.ex* h, std.fo._Node* _Rootnode)
        {
            std.fo._Node* ptr = _Rootnode;
            if (*((sbyte*)_Rootnode + 45) == 0)
            {
                std.ex* ptr2 = (std.ex*)((byte*)h + 1);
                do
                {
                    bnp(h, *(std.fo._Node**)((byte*)ptr + 8));
                    ptr = *(std.fo._Node**)ptr;
                    bns((std.fq*)ptr2, _Rootnode);
                    delete((void*)_Rootnode);
                    _Rootnode = ptr;
                }
                while (*((sbyte*)ptr + 45) == 0);
            }
        }

        internal static unsafe void bns(std.fq* h, std.fo._Node* _Ptr)
        {
            std.fc* ptr = (std.fc*)((byte*)_Ptr + 12);
            dhr((std.cz*)ptr);
        }

        internal static unsafe int bnz(char** ptr)
        {
            int result;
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
        /// or grows the current heap block. Bad arguments and allocation failure throw through bkc.
        /// </summary>
        internal static unsafe void boc(char** ppBuff, int nLength, char* pszFixedBuffer, int nFixedBufferLength)
        {
            if (ppBuff == null)
            {
                bkc(-2147024809);
            }

            if (nLength < 0)
            {
                bkc(-2147024809);
            }

            if (pszFixedBuffer == null)
            {
                bkc(-2147024809);
            }

            if (*ppBuff != pszFixedBuffer)
            {
                if (nLength > nFixedBufferLength)
                {
                    char* ptr = (char*)_recalloc(*ppBuff, (uint)nLength, 2u);
                    if (ptr == null)
                    {
                        bkc(-2147024882);
                    }

                    *ppBuff = ptr;
                }
                else
                {
                    // Shrinking back to the fixed size frees the heap block first, so the old
                    // pointer must not be used after this call.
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

            if (*ppBuff == null)
            {
                bkc(-2147024882);
            }
        }

        /// <summary>
        /// Copies [_First, _Last) forward to _Ptr and returns the end of the copy. memmove_s allows
        /// the two ranges to overlap.
        /// </summary>
        internal static unsafe char** bod(std.fi* h, char** _First, char** _Last, char** _Ptr)
        {
            int num = (int)((byte*)_Last - (byte*)_First >> 2);
            int num2 = num * 4;
            char** ptr = (char**)((byte*)_Ptr + num2);
            if (num > 0)
            {
                memmove_s(_Ptr, (uint)num2, _First, (uint)num2);
            }

            return ptr;
        }

        /// <summary>
        /// Copies [_First, _Last) so that it ends at _Dest and returns the start of the copy. This
        /// is used when moving elements toward higher addresses.
        /// </summary>
        internal static unsafe char** boe(char** _First, char** _Last, char** _Dest)
        {
            int num = (int)((byte*)_Last - (byte*)_First >> 2);
            int num2 = num * 4;
            char** ptr = (char**)((byte*)_Dest - num2);
            if (num > 0)
            {
                memmove_s(ptr, (uint)num2, _First, (uint)num2);
            }

            return ptr;
        }

        /// <summary>
        /// Median-of-three pivot choice. Ranges of more than 40 elements use a median of three
        /// medians, each taken over elements num2 apart; for 81 elements num2 is 10.
        /// </summary>
        internal static unsafe void bok(char** _First, char** _Mid, char** _Last, LPOLESTRLessThan _Pred)
        {
            int num = (int)(((byte*)_Last - (byte*)_First) / sizeof(void*));
            if (40 < num)
            {
                uint num2 = (uint)((num + 1) / 8);
                char** ptr = (char**)((byte*)_First + num2 * sizeof(void*));
                bon(_First, ptr, (char**)((byte*)_First + num2 * 2 * sizeof(void*)), _Pred);
                bon((char**)((byte*)_Mid - num2 * sizeof(void*)), _Mid, (char**)((byte*)_Mid + num2 * sizeof(void*)), _Pred);
                char** ptr2 = (char**)((byte*)_Last - num2 * sizeof(void*));
                bon((char**)((byte*)_Last - num2 * 2 * sizeof(void*)), ptr2, _Last, _Pred);
                bon(ptr, _Mid, ptr2, _Pred);
            }
            else
            {
                bon(_First, _Mid, _Last, _Pred);
            }
        }

        /// <summary>
        /// Builds a heap by sifting down every parent index, going from num/2 - 1 down to 0.
        /// </summary>
        internal static unsafe void bol(char** _First, char** _Last, LPOLESTRLessThan _Pred, int* distanceTag, char** valueTag)
        {
            int num = (int)(((byte*)_Last - (byte*)_First) / sizeof(void*));
            int i = num / 2;
            if (0 < i)
            {
                do
                {
                    i--;
                    boo(_First, i, num, _First[i], _Pred);
                }
                while (i > 0);
            }
        }

        /// <summary>
        /// Heap sort phase: swaps the root into the last place, shrinks the heap by one element (4
        /// bytes) and sifts the moved value down, until only one element is left.
        /// </summary>
        internal static unsafe void bom(char** _First, char** _Last, LPOLESTRLessThan _Pred)
        {
            int num = (int)((byte*)_Last - (byte*)_First);
            int num2 = num / sizeof(void*);
            if (num2 <= 1)
            {
                return;
            }

            int num3 = num;
            do
            {
                if (1 < num2)
                {
                    char** last = (char**)((byte*)_First + num3 - sizeof(void*));
                    char* ptr = *last;
                    *last = *_First;
                    boo(_First, 0, (num3 - sizeof(void*)) / sizeof(void*), ptr, _Pred);
                }

                num3 -= sizeof(void*);
                int num4 = num3 / sizeof(void*);
                num2 = num4;
            }
            while (1 < num2);
        }

        /// <summary>
        /// Rotates [_First, _Last) so that _Mid becomes the first element. It uses cycles whose
        /// count is the gcd of the two lengths; for a length of 6 with _Mid at 4, gcd(6,4)=2 gives
        /// 2 cycles.
        /// </summary>
        internal static unsafe void boq(char** _First, char** _Mid, char** _Last, int* distanceTag, char** valueTag)
        {
            int result = (int)(((byte*)_Mid - (byte*)_First) / sizeof(void*));
            int result2 = (int)(((byte*)_Last - (byte*)_First) / sizeof(void*));
            int num = result2;
            int i = result;
            if (result != 0)
            {
                do
                {
                    int num2 = num % i;
                    num = i;
                    i = num2;
                }
                while (i != 0);
            }

            // A gcd equal to the full length means _Mid is at _First, so there is nothing to
            // rotate.
            if (num >= result2 || 0 >= num)
            {
                return;
            }

            char** ptr = (char**)((byte*)_First + num * sizeof(void*));
            while (true)
            {
                char** ptr2 = ptr;
                char* ptr3 = *ptr;
                char** ptr5 = (char**)((byte*)ptr + result * sizeof(void*));
                char** ptr6 = (ptr5 == _Last) ? _First : ptr5;
                char** ptr4 = ptr6;
                if (ptr6 != ptr)
                {
                    while (true)
                    {
                        *ptr2 = *ptr4;
                        ptr2 = ptr4;
                        int num3 = (int)(((byte*)_Last - (byte*)ptr4) / sizeof(void*));
                        // Steps the index forward by the shift and wraps it past _Last back to the
                        // start, so each cycle visits the positions modulo the length.
                        char** ptr7 = ((result >= num3) ? ((char**)((byte*)_First + (result - num3) * sizeof(void*))) : ((char**)((byte*)ptr4 + result * sizeof(void*))));
                        ptr4 = ptr7;
                        if (ptr7 == ptr)
                        {
                            break;
                        }
                    }
                }

                *ptr2 = ptr3;
                num--;
                ptr = (char**)((byte*)ptr - sizeof(void*));
                if (num <= 0)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Ordinal less-than on UTF-16 code units, compared as signed shorts. A string that is a
        /// proper prefix of the other sorts first, and equal strings return false.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool bor(LPOLESTRLessThan* h, char* pXStr, char* pYStr)
        {
            char* ptr = pYStr;
            short num = *(short*)pXStr;
            short num2 = *(short*)pYStr;
            if (num >= num2)
            {
                int num3 = (int)((byte*)pXStr - (byte*)pYStr);
                do
                {
                    if (num > num2 || num == 0)
                    {
                        return false;
                    }

                    ptr++;
                    num = *(short*)((byte*)ptr + num3);
                    num2 = *(short*)ptr;
                }
                while (num >= num2);
            }

            return true;
        }

        internal static unsafe void delete(void* h, void* n)
        {
        }

        /// <summary>
        /// Turns the last Win32 error into an HRESULT with HRESULT_FROM_WIN32; for example 5
        /// becomes 0x80070005. A value that is 0, or already negative, is passed on as it is. It
        /// then throws through bkc.
        /// </summary>
        internal static unsafe void bov()
        {
            uint lastError = GetLastError();
            uint num;
            if ((int)lastError > 0)
            {
                num = (lastError & 0xFFFFu) | 0x80070000u;
            }
            else
            {
                num = lastError;
            }

            bkc((int)num);
        }

        internal static unsafe void bow(ATL.bc* h)
        {
            ATL.CComAutoDeleteCriticalSection* ptr = (ATL.CComAutoDeleteCriticalSection*)((byte*)h + 4);
            ATL.CComAutoDeleteCriticalSection* ptr2 = (ATL.CComAutoDeleteCriticalSection*)((byte*)ptr + 24);
            // The flag byte at offset 24 makes sure the critical section is deleted only once,
            // even if this runs twice.
            if (*(byte*)ptr2 != 0)
            {
                *(sbyte*)ptr2 = 0;
                DeleteCriticalSection((_RTL_CRITICAL_SECTION*)ptr);
            }
        }

        internal static unsafe void box(ATL.CComAutoDeleteCriticalSection* h)
        {
            ATL.CComAutoDeleteCriticalSection* ptr = (ATL.CComAutoDeleteCriticalSection*)((byte*)h + 24);
            if (*(byte*)ptr != 0)
            {
                *(sbyte*)ptr = 0;
                DeleteCriticalSection((_RTL_CRITICAL_SECTION*)h);
            }
        }

        internal static unsafe void boy(COPCBrowseServerAddressSpace* h)
        {
            COPCBrowseServerAddressSpace* obj = ((h != null) ? (COPCBrowseServerAddressSpace*)((byte*)h + 4) : null);
            ATL.CComAutoDeleteCriticalSection* ptr = (ATL.CComAutoDeleteCriticalSection*)((byte*)obj + 4);
            ATL.CComAutoDeleteCriticalSection* ptr2 = (ATL.CComAutoDeleteCriticalSection*)((byte*)ptr + 24);
            if (*(byte*)ptr2 != 0)
            {
                *(sbyte*)ptr2 = 0;
                DeleteCriticalSection((_RTL_CRITICAL_SECTION*)ptr);
            }
        }

        /// <summary>
        /// Duplicates *p2 into CoTaskMemAlloc memory, which the caller frees with CoTaskMemFree. A
        /// size over 4 GB leaves the result null and gives E_OUTOFMEMORY, and so does a failed
        /// allocation. *p1 is always written, even on failure.
        /// </summary>
        internal static unsafe int boz(char** p1, char** p2)
        {
            if (p1 == null || p2 == null)
            {
                bkc(-2147467259);
            }

            void* ptr = null;
            int num = 0;
            uint num2 = (uint)(lstrlenW(*p2) + 1);
            ulong num3 = num2 * 2uL;
            if (num3 <= 4294967295uL)
            {
                ptr = CoTaskMemAlloc((uint)num3);
            }

            *p1 = (char*)ptr;
            if (ptr == null)
            {
                num = -2147024882;
            }
            else
            {
                char* ptr2 = *p2;
                int num4 = lstrlenW(ptr2);
                if (0 != memcpy_s(ptr, num2 << 1, ptr2, (uint)(num4 * 2 + 2)))
                {
                    num = -2147467259;
                }
            }

            return num;
        }

        /// <summary>
        /// maxSize is in characters. The copy includes the terminator, and it fails, returning
        /// false, when src does not fit.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        internal static unsafe bool ocscpy_s(char* dest, uint maxSize, char* src)
        {
            int num = lstrlenW(src);
            return (byte)((0 == memcpy_s(dest, (uint)((uint)maxSize * 2u), src, (uint)(num * 2 + 2))) ? 1u : 0u) != 0;
        }

        internal static unsafe int bpb(_GUID* rguid1)
        {
            int result;
            if (*(int*)rguid1 == 0 && *((int*)rguid1 + 1) == 0 && *((int*)rguid1 + 2) == 192 && *((int*)rguid1 + 3) == 1174405120)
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

        internal static unsafe void bph(std.gm* h, std.gl._Node* _Ptr, uint count)
        {
            delete((void*)_Ptr);
        }

        internal static unsafe uint bpj(CAddrNode* h)
        {
            return *(uint*)((short*)h + 4 + sizeof(void*) / 2);
        }

        /// <summary>
        /// Stores the upper and lower limits and sets the flag at int offset 12. That flag tells
        /// the getter bpw that the limits are valid.
        /// </summary>
        internal static unsafe void bpl(COPCAnalData* h, float uI, float uA)
        {
            *((float*)h + 13) = uA;
            *((float*)h + 14) = uI;
            *((int*)h + 12) = 1;
        }

        /// <summary>
        /// Only the type tag and the 8-byte value are written. The other bytes of the variant are
        /// left as they were.
        /// </summary>
        internal static unsafe ATL.CComVariant* bku(ATL.CComVariant* h, double dblSrc, ushort vtSrc)
        {
            *(ushort*)h = vtSrc;
            *((double*)h + 1) = dblSrc;
            return h;
        }

        internal static unsafe int bpn(CExpression* h)
        {
            return *((int*)h + 13);
        }

        internal static unsafe void bpp(CCanOpen404Data* h)
        {
            bpr((CCanOpenData*)h);
        }

        internal static unsafe void bpq(CCanOpen401Data* h)
        {
            bpr((CCanOpenData*)h);
        }

        internal static unsafe int bpt(CCanOpenData* h)
        {
            return *((int*)h + 12);
        }

        internal static unsafe void bpu(CCanOpenData* h, [MarshalAs(UnmanagedType.U1)] bool status)
        {
            *(bool*)((int*)h + 9) = status;
        }

        internal static unsafe void bpv(CCanOpenData* h, [MarshalAs(UnmanagedType.U1)] bool status)
        {
            *(bool*)((int*)h + 11) = status;
        }

        /// <summary>
        /// Returns the stored limits only when the flag at int offset 12 is 1; otherwise both are
        /// reported as 0.
        /// </summary>
        internal static unsafe void bpw(CCanOpenData* h, float* uI, float* uA)
        {
            if (*((int*)h + 12) == 1)
            {
                *uA = *((float*)h + 13);
                *uI = *((float*)h + 14);
            }
            else
            {
                *uA = 0f;
                *uI = 0f;
            }
        }

        internal static unsafe void bqb(CCanOpenS2BData* h)
        {
            bpr((CCanOpenData*)h);
        }

        internal static unsafe short bqc(CCanOpen401Data* h)
        {
            return *(short*)((int*)h + 30);
        }

        internal static unsafe void bqg(CLMBData* h)
        {
            bpr((CCanOpenData*)h);
        }

        internal static unsafe std.gt._Node** bqk(std.gs* h)
        {
            return (std.gt._Node**)(*(byte**)((byte*)h + 4) + 4);
        }

        internal static unsafe std.gt._Node** bql(std.gt._Node* _Pnode)
        {
            return (std.gt._Node**)((byte*)_Pnode + 4);
        }
    }

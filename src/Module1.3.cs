internal partial class Module1
{
    internal static unsafe int TransactionInit(CTransaction* h, uint dwTransactionID, COPCGroup* pOPCGroup, uint dwConnection)
    {
        *((int*)h + 4) = (int)dwTransactionID;
        *((int*)h + 5) = (int)pOPCGroup;
        *((int*)h + 6) = (int)dwConnection;
        return 0;
    }

    internal static unsafe CTransaction* TransactionQueueDequeue(CTransactionQueue* h)
    {
        _RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)h;
        CTransaction** first = (CTransaction**)((byte*)h + 24);
        EnterCriticalSection(section);
        CTransaction* transaction = *first;
        if (transaction != null)
        {
            *first = *(CTransaction**)((byte*)transaction + 8);
            if (*first == null)
            {
                *(CTransaction**)((byte*)h + 32) = null;
            }
        }
        LeaveCriticalSection(section);
        return transaction;
    }

    internal static unsafe void AsyncIOMgrRun(CAsyncIOMgr* h)
    {
        CTransaction* transaction;
        while ((transaction = TransactionQueueWaitForNext((CTransactionQueue*)h)) != null)
        {
            (*(delegate*<CTransaction*, int>*)transaction)(transaction);
            delete((void*)transaction);
        }
    }

    internal static unsafe CAddrNode* AddrNodeFindBranch(CAddrNode* node, char* szBranch)
    {
        CAddrNode* child = FindAddrNodeChild(node, new string(szBranch));
        return child != null && *(void**)((byte*)child + 8) != null ? child : null;
    }

    internal static unsafe CAddrNode* AddrNodeFindItem(CAddrNode* root, char* szItemID)
    {
        CAddrNode* node = root;
        foreach (string name in new string(szItemID).Split('.'))
        {
            node = FindAddrNodeChild(node, name);
            if (node == null)
            {
                break;
            }
        }
        return node;
    }

    /// <summary>
    /// The child of node with that name, or null; a leaf has no child list at +8.
    /// </summary>
    internal static unsafe CAddrNode* FindAddrNodeChild(CAddrNode* node, string name)
    {
        byte* list = *(byte**)((byte*)node + 8);
        if (list == null)
        {
            return null;
        }
        void** head = *(void***)(list + sizeof(void*));
        for (void** entry = (void**)head[0]; entry != head; entry = (void**)entry[0])
        {
            CAddrNode* child = (CAddrNode*)entry[2];
            if (new string(*(char**)child) == name)
            {
                return child;
            }
        }
        return null;
    }

    internal static unsafe void DestroyCanOpenData(CCanOpenData* h)
    {
        VariantClear((tagVARIANT*)((byte*)h + 88));
    }
}

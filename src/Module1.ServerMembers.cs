internal partial class Module1
{
    /// <summary>
    /// Stores the id, group and connection as ints at byte offsets +16, +20 and +24, the slots each
    /// kind's execute routine reads back; the routine at +0 and the queue link at +8 are left as
    /// they were.
    /// </summary>
    internal static unsafe int TransactionInit(CTransaction* self, uint dwTransactionID, COPCGroup* pOPCGroup, uint dwConnection)
    {
        *((int*)self + 4) = (int)dwTransactionID;
        *((int*)self + 5) = (int)pOPCGroup;
        *((int*)self + 6) = (int)dwConnection;
        return 0;
    }

    /// <summary>
    /// Pops the head under the queue's lock without waiting, giving null when the queue is empty.
    /// </summary>
    internal static unsafe CTransaction* TransactionQueueDequeue(CTransactionQueue* self)
    {
        _RTL_CRITICAL_SECTION* section = (_RTL_CRITICAL_SECTION*)self;
        CTransaction** first = (CTransaction**)((byte*)self + 24);
        EnterCriticalSection(section);
        CTransaction* transaction = *first;
        if (transaction != null)
        {
            *first = *(CTransaction**)((byte*)transaction + 8);
            // Once the last transaction leaves, the tail at +32 is cleared too, so first and last
            // both read null on an empty queue.
            if (*first == null)
            {
                *(CTransaction**)((byte*)self + 32) = null;
            }
        }
        LeaveCriticalSection(section);
        return transaction;
    }

    /// <summary>
    /// CAsyncIOMgr keeps its queue at +0, so self is used as the queue; each transaction runs on
    /// this thread, in queue order, until TransactionQueueWaitForNext returns null.
    /// </summary>
    internal static unsafe void AsyncIOMgrRun(CAsyncIOMgr* self)
    {
        CTransaction* transaction;
        while ((transaction = TransactionQueueWaitForNext((CTransactionQueue*)self)) != null)
        {
            (*(delegate*<CTransaction*, int>*)transaction)(transaction);
            // The routine's result is dropped, and the transaction is freed whatever it returned.
            delete(transaction);
        }
    }

    /// <summary>
    /// A branch is a child that has its own child list at +8; a leaf of that name, or no such
    /// child, gives null.
    /// </summary>
    internal static unsafe CAddrNode* AddrNodeFindBranch(CAddrNode* node, char* szBranch)
    {
        CAddrNode* child = FindAddrNodeChild(node, new string(szBranch));
        return child != null && *(void**)((byte*)child + 8) != null ? child : null;
    }

    /// <summary>
    /// Walks the dotted ID one name per level: "a.b" finds child a of root, then a's child b. A
    /// missing level gives null.
    /// </summary>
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
        // The head node is a sentinel, and nodes are next, prev, value, so the walk follows [0]
        // back round to the head and reads each child from [2].
        void** head = *(void***)(list + sizeof(void*));
        for (void** entry = (void**)head[0]; entry != head; entry = (void**)entry[0])
        {
            CAddrNode* child = (CAddrNode*)entry[2];
            // Exact, case-sensitive match; the first match wins.
            if (new string(*(char**)child) == name)
            {
                return child;
            }
        }
        return null;
    }

    internal static unsafe void DestroyCanOpenData(CCanOpenData* self)
    {
        VariantClear((tagVARIANT*)((byte*)self + 88));
    }
}

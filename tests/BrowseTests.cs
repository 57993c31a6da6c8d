/*
 * Builds small address-space trees in unmanaged memory by writing node fields at fixed byte
 * offsets, then checks the browse, data-type and access-rights filters, navigation by dotted item
 * ID and by branch name, and lazy child-list creation. Leaf allocates a zeroed node and Branch
 * splices children into that node's circular list, so every test depends on the CAddrNode layout
 * these offsets assume.
 */
using System.Runtime.InteropServices;
using Xunit;

public unsafe class BrowseTests
{
    private const ushort VT_I2 = 2, VT_R4 = 4;

    /// <summary>
    /// The name pointer goes at offset 0 and the child-list pointer at offset 8 stays null. Access
    /// rights go at 8 plus a pointer size, and the variant type goes 4 bytes after that.
    /// </summary>
    private static CAddrNode* Leaf(string name, ushort vartype, uint accessRights)
    {
        var node = (CAddrNode*)NativeMemory.AllocZeroed((nuint)sizeof(CAddrNode));
        *(char**)node = (char*)Marshal.StringToHGlobalUni(name);
        *(uint*)((byte*)node + 8 + sizeof(void*)) = accessRights;
        *(ushort*)((byte*)node + 12 + sizeof(void*)) = vartype;
        return node;
    }

    private static CAddrNode* Branch(string name, params CAddrNode*[] children)
    {
        // A branch starts as a leaf with type 0 and no rights. EnsureAddrNodeChildList then gives
        // it a list whose sentinel head is at list + pointer size and whose count is at list + 2
        // pointers.
        CAddrNode* node = Leaf(name, 0, 0);
        Module1.EnsureAddrNodeChildList(node);
        byte* list = *(byte**)((byte*)node + 8);
        void** head = *(void***)(list + sizeof(void*));
        foreach (CAddrNode* child in children)
        {
            // Each entry is { next, prev, child } and is spliced in just before the sentinel, at
            // the tail, so children keep argument order. head[1] is the old tail: its next and
            // head's prev both become the new entry, and then the count is raised by one.
            var entry = (void**)NativeMemory.Alloc((nuint)(3 * sizeof(void*)));
            entry[0] = head;
            entry[1] = head[1];
            entry[2] = child;
            *(void**)head[1] = entry;
            head[1] = entry;
            (*(int*)(list + 2 * sizeof(void*)))++;
        }
        return node;
    }

    [Fact]
    public void FiltersOnBranchLeafDataTypeAndAccessRights()
    {
        CAddrNode* value = Leaf("Value", VT_R4, 3u);
        CAddrNode* node = Branch("Node1", value);

        // Filter 1 passes the branch but not the leaf, filter 2 passes the leaf but not the
        // branch, and filter 3 passes the leaf.
        Assert.Equal(1, Module1.AddrNodePassesBrowseFilter(node, 1));
        Assert.Equal(0, Module1.AddrNodePassesBrowseFilter(value, 1));
        Assert.Equal(1, Module1.AddrNodePassesBrowseFilter(value, 2));
        Assert.Equal(0, Module1.AddrNodePassesBrowseFilter(node, 2));
        Assert.Equal(1, Module1.AddrNodePassesBrowseFilter(value, 3));

        // A leaf passes when its type matches or the requested type is 0. The branch, whose own
        // type is 0, passes even against VT_I2.
        Assert.Equal(1, Module1.AddrNodePassesDataTypeFilter(value, VT_R4));
        Assert.Equal(0, Module1.AddrNodePassesDataTypeFilter(value, VT_I2));
        Assert.Equal(1, Module1.AddrNodePassesDataTypeFilter(node, VT_I2));
        Assert.Equal(1, Module1.AddrNodePassesDataTypeFilter(value, 0));

        Assert.Equal(3u, Module1.AddrNodeGetAccessRights(value));
    }

    [Fact]
    public void BrowsesToItemIdsAndDownIntoBranches()
    {
        CAddrNode* value = Leaf("Value", VT_R4, 1u);
        CAddrNode* node = Branch("Node1", Leaf("Status", VT_I2, 1u), value);
        CAddrNode* root = Branch("", node);
        // The address space keeps its root node pointer at byte 12.
        CAddrSpace space = default;
        *(CAddrNode**)((byte*)&space + 12) = root;

        CAddrNode* cursor = root;
        fixed (char* id = "Node1.Value", missing = "Node1.Speed")
        {
            // The ID is resolved one dotted segment at a time from the root. An unknown item
            // returns 0xC0040007 and leaves the cursor where the last call put it.
            Assert.Equal(0, Module1.AddrSpaceBrowseToItem(&space, id, &cursor));
            Assert.True(cursor == value);
            Assert.Equal(unchecked((int)0xC0040007), Module1.AddrSpaceBrowseToItem(&space, missing, &cursor));
            Assert.True(cursor == value);
        }

        cursor = root;
        fixed (char* branch = "Node1", leaf = "Status")
        {
            // BrowseDown moves only into branches. Naming the leaf returns E_FAIL and leaves the
            // cursor on Node1.
            Assert.Equal(0, Module1.AddrSpaceBrowseDown(&space, branch, &cursor));
            Assert.True(cursor == node);
            Assert.Equal(unchecked((int)0x80004005), Module1.AddrSpaceBrowseDown(&space, leaf, &cursor));
            Assert.True(cursor == node);
        }
    }

    [Fact]
    public void ChildListIsCreatedOnceAndNullOutPointerIsRejected()
    {
        CAddrNode* node = Leaf("Node1", 0, 0);
        Module1.EnsureAddrNodeChildList(node);
        byte* list = *(byte**)((byte*)node + 8);
        void** head = *(void***)(list + sizeof(void*));
        // A new list's sentinel points to itself in both directions and its count is 0. The second
        // Ensure call keeps that same list.
        Assert.True(head[0] == head && head[1] == head);
        Assert.Equal(0, *(int*)(list + 2 * sizeof(void*)));
        Module1.EnsureAddrNodeChildList(node);
        Assert.True(*(byte**)((byte*)node + 8) == list);

        COPCBrowseServerAddressSpace browser = default;
        // A null output pointer returns E_INVALIDARG.
        Assert.Equal(unchecked((int)0x80070057), Module1.BrowseAccessPaths(&browser, null, null));
    }
}

/*
 * Tests wrappers over standard-library containers: vector size taken from begin and end pointers,
 * list-iterator comparison, string-backed what() and string destructors, and erasing a tree
 * subtree. SetString stores a malloc'ed UTF-8 copy in the pointer slot at offset 4 of a string
 * object, and the destroy calls then free it.
 */
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public unsafe class ContainerTests
{
    private static void SetString(void* text, string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value + "\0");
        var characters = (byte*)Module1.malloc((uint)bytes.Length);
        Marshal.Copy(bytes, 0, (nint)characters, bytes.Length);
        *(byte**)((byte*)text + 4) = characters;
    }

    [Fact]
    public void VectorEmptinessAndSize()
    {
        std.fi vector;
        Module1.VectorInit(&vector);
        Assert.True(Module1.VectorEmpty(&vector));
        Assert.Equal(0u, Module1.VectorSize(&vector));
        *((int*)&vector + 1) = 1000;
        *((int*)&vector + 2) = 1012;
        Assert.False(Module1.VectorEmpty(&vector));
        Assert.Equal(3u, Module1.VectorSize(&vector));
    }

    [Fact]
    public void IteratorsCompareOnlyWithinOneList()
    {
        // Each iterator is a pair { list, node }. Pairs on list 1 compare by node (5 vs 6 differ,
        // 5 vs 5 are equal), and comparing with an iterator on list 2 throws ArgumentException.
        int* iterators = stackalloc int[] { 1, 5, 1, 6, 1, 5, 2, 5 };
        Assert.True(Module1.ListIteratorNotEqual((std.af.ag*)iterators, (std.af.ag*)(iterators + 2)));
        Assert.False(Module1.ListIteratorNotEqual((std.af.ag*)iterators, (std.af.ag*)(iterators + 4)));
        Assert.Throws<System.ArgumentException>(() => Module1.ListIteratorNotEqual((std.af.ag*)iterators, (std.af.ag*)(iterators + 6)));
    }

    [Fact]
    public void StringsReadAndFreeTheirCharacters()
    {
        std.logic_error error = default;
        // A default error has no characters, yet what() yields an empty string rather than null.
        Assert.Equal("", new string(Module1.LogicErrorWhat(&error)));
        SetString((byte*)&error + 12, "invalid item");
        Assert.Equal("invalid item", new string(Module1.LogicErrorWhat(&error)));

        std.fb name = default;
        SetString(&name, "Node1");
        Module1.DestroyString(&name);
        Assert.True(*(void**)((byte*)&name + 4) == null);
        std.fc value = default;
        SetString(&value, "Value");
        Module1.DestroyString(&value);
        Assert.True(*(void**)((byte*)&value + 4) == null);

        // Destroying the container frees the buffer at offset 0 and nulls that pointer.
        std.at storage = default;
        *(void**)&storage = Module1.malloc(16u);
        Module1.DestroyContainer(&storage);
        Assert.True(*(void**)&storage == null);
    }

    [Fact]
    public void SubtreeIsFreedUpToTheSentinel()
    {
        // The sentinel is a zeroed 48-byte node with byte 45 set. The erase recursion stops on it
        // at every leaf, and the flag is still 1 afterwards.
        var sentinel = (byte*)NativeMemory.AllocZeroed(48);
        sentinel[45] = 1;
        byte* Node(byte* left, byte* right, string name)
        {
            var node = (byte*)Module1.calloc(1u, 48u);
            *(byte**)node = left;
            *(byte**)(node + 8) = right;
            SetString(node + 12, name);
            return node;
        }
        byte* root = Node(Node(sentinel, sentinel, "a"), Node(sentinel, sentinel, "c"), "b");
        std.ex tree = default;
        Module1.TreeEraseSubtree(&tree, (std.fo._Node*)root);
        Assert.Equal(1, sentinel[45]);
    }
}

// Stand-in for MSVC's C++ standard library (std): the containers' native layouts and the members of
// theirs that the module calls, written for this build.
using System.Runtime.InteropServices;

namespace std
{
    // +12 the message (cz).
    [StructLayout(LayoutKind.Sequential, Size = 40)] internal struct logic_error { }

    // A string: +4 its NUL-terminated characters from malloc, null when empty.
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct cz { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct fb { }
    [StructLayout(LayoutKind.Sequential, Size = 28)] internal struct fc { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct bb { }

    // A container: +0 the storage it holds, from @new, null when none.
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct an { }
    [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct at { }

    // A list: +8 head node, +16 size; a node is next, prev, value.
    [StructLayout(LayoutKind.Sequential, Size = 20)]
    internal struct af
    {
        // An iterator: int 0 its list, int 1 its node.
        [StructLayout(LayoutKind.Sequential, Size = 8)] internal struct ag { }
    }

    // A vector of pointers: int 1 first, int 2 last, int 3 end.
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct fi { }

    // A tree: +4 head node.
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct ex { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct fq { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct fr { }
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct gm { }
    [StructLayout(LayoutKind.Sequential, Size = 12)] internal struct gs { }
}

namespace std.ay
{
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Node { }
}

namespace std.fo
{
    // +0 left, +8 right, +12 the string (fc), +45 isnil.
    [StructLayout(LayoutKind.Sequential, Size = 48)] internal struct _Node { }
}

namespace std.gl
{
    [StructLayout(LayoutKind.Sequential, Size = 1)] internal struct _Node { }
}

namespace std.gt
{
    // +0 left, +4 parent, +8 right.
    [StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _Node { }
}

internal partial class Module1
{
    private static readonly unsafe sbyte* EmptyCString = (sbyte*)calloc(1u, 1u);

    internal static unsafe sbyte* StringCStr(std.cz* self)
    {
        sbyte* characters = *(sbyte**)((byte*)self + 4);
        return characters != null ? characters : EmptyCString;
    }

    internal static unsafe void DestroyString(std.cz* self)
    {
        free(*(void**)((byte*)self + 4));
        *(void**)((byte*)self + 4) = null;
    }

    internal static unsafe void ContainerFreeStorage(std.an* self)
    {
        delete(*(void**)self);
        *(void**)self = null;
    }

    internal static unsafe void* ListNewHeadNode(std.af* self)
    {
        void** head = (void**)@new((uint)(3 * sizeof(void*)));
        head[0] = head;
        head[1] = head;
        head[2] = null;
        return head;
    }

    internal static unsafe void MedianOfThree(char** _First, char** _Mid, char** _Last, LPOLESTRLessThan _Pred)
    {
        if (OleStrLessThan(&_Pred, *_Mid, *_First))
        {
            SwapPointers(_Mid, _First);
        }
        if (OleStrLessThan(&_Pred, *_Last, *_Mid))
        {
            SwapPointers(_Last, _Mid);
            if (OleStrLessThan(&_Pred, *_Mid, *_First))
            {
                SwapPointers(_Mid, _First);
            }
        }
    }

    private static unsafe void SwapPointers(char** left, char** right)
    {
        char* held = *left;
        *left = *right;
        *right = held;
    }

    internal static unsafe void AdjustHeap(char** _First, int _Hole, int _Bottom, char* _Val, LPOLESTRLessThan _Pred)
    {
        int top = _Hole;
        int child = 2 * _Hole + 2;
        for (; child < _Bottom; child = 2 * child + 2)
        {
            if (OleStrLessThan(&_Pred, _First[child], _First[child - 1]))
            {
                child--;
            }
            _First[_Hole] = _First[child];
            _Hole = child;
        }
        if (child == _Bottom)
        {
            _First[_Hole] = _First[_Bottom - 1];
            _Hole = _Bottom - 1;
        }
        for (int parent = (_Hole - 1) / 2; top < _Hole && OleStrLessThan(&_Pred, _First[parent], _Val); parent = (_Hole - 1) / 2)
        {
            _First[_Hole] = _First[parent];
            _Hole = parent;
        }
        _First[_Hole] = _Val;
    }
}

// Stand-in for the Microsoft C runtime and its C++ operators new and delete, handed on to .NET's
// NativeMemory. Each block carries its size in a 16-byte header, so that _recalloc can keep it.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    private const int HeapBlockHeaderSize = 16;

    internal static unsafe void* malloc(uint size)
    {
        try
        {
            byte* block = (byte*)NativeMemory.Alloc(size + (nuint)HeapBlockHeaderSize);
            *(nuint*)block = size;
            return block + HeapBlockHeaderSize;
        }
        catch (OutOfMemoryException)
        {
            return null;
        }
    }

    internal static unsafe void free(void* memory)
    {
        if (memory != null)
        {
            NativeMemory.Free((byte*)memory - HeapBlockHeaderSize);
        }
    }

    internal static unsafe void* calloc(uint count, uint size)
    {
        return _recalloc(null, count, size);
    }

    internal static unsafe void* _recalloc(void* memory, uint count, uint size)
    {
        ulong bytes = (ulong)count * size;
        if (bytes > uint.MaxValue)
        {
            return null;
        }
        void* resized = malloc((uint)bytes);
        if (resized != null)
        {
            nuint kept = memory != null ? Math.Min(*(nuint*)((byte*)memory - HeapBlockHeaderSize), (nuint)bytes) : 0;
            NativeMemory.Copy(memory, resized, kept);
            NativeMemory.Clear((byte*)resized + kept, (nuint)bytes - kept);
            free(memory);
        }
        return resized;
    }

    /// <summary>
    /// Out of memory throws a COMException through AtlThrow, where C++ operator new throws
    /// std::bad_alloc.
    /// </summary>
    internal static unsafe void* @new(uint size)
    {
        void* memory = malloc(size);
        if (memory == null)
        {
            AtlThrow(unchecked((int)0x8007000E));
        }
        return memory;
    }

    internal static unsafe void delete(void* memory)
    {
        free(memory);
    }

    internal static unsafe void* NewArray(uint size)
    {
        return @new(size);
    }

    internal static unsafe void DeleteArray(void* memory)
    {
        delete(memory);
    }

    internal static int toupper(int c)
    {
        return c >= 'a' && c <= 'z' ? c - ('a' - 'A') : c;
    }

    internal static int _ismbcdigit(uint c)
    {
        return c >= '0' && c <= '9' ? 1 : 0;
    }

    internal static unsafe int memcpy_s(void* dest, uint destSize, void* src, uint count)
    {
        // As memmove_s, but a failed copy clears the destination.
        int error = memmove_s(dest, destSize, src, count);
        if (error != 0 && dest != null)
        {
            NativeMemory.Clear(dest, destSize);
        }
        return error;
    }

    /// <summary>
    /// Bad arguments only return an error code here; the CRT's secure functions call the invalid
    /// parameter handler first.
    /// </summary>
    internal static unsafe int memmove_s(void* dest, uint destSize, void* src, uint count)
    {
        if (count == 0u)
        {
            return 0;
        }
        if (dest == null || src == null)
        {
            return 22;
        }
        if (destSize < count)
        {
            return 34;
        }
        Buffer.MemoryCopy(src, dest, destSize, count);
        return 0;
    }

    internal static unsafe int _mbsnbcpy_s(byte* dest, uint sizeInBytes, byte* src, uint count)
    {
        if (dest == null || sizeInBytes == 0u)
        {
            return 22;
        }
        if (src == null)
        {
            *dest = 0;
            return 22;
        }
        uint length = 0u;
        while (length < count && src[length] != 0)
        {
            length++;
        }
        if (length >= sizeInBytes)
        {
            *dest = 0;
            return 34;
        }
        Buffer.MemoryCopy(src, dest, sizeInBytes, length);
        dest[length] = 0;
        return 0;
    }

    /// <summary>
    /// Throws ArgumentException, where the CRT calls the invalid parameter handler, which by
    /// default ends the process.
    /// </summary>
    internal static void _invalid_parameter_noinfo()
    {
        throw new ArgumentException("An invalid parameter was passed to a C runtime function.");
    }
}

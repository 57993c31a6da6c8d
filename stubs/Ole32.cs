// Stand-in for COM's ole32 and OLE Automation's oleaut32: task memory and VARIANTs, handed on to
// .NET's Marshal; CoSuspendClassObjects belongs to COM's host and is a plain stand-in that notes it
// was asked.
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)] internal struct _GUID { }

// +0 VARTYPE, +8 value.
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct tagVARIANT { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct IEnumString { }

internal partial class Module1
{
    private const ushort VT_BSTR = 8;

    internal static unsafe void* CoTaskMemAlloc(uint size)
    {
        return CoTaskMemRealloc(null, size);
    }

    internal static unsafe void CoTaskMemFree(void* memory)
    {
        Marshal.FreeCoTaskMem((IntPtr)memory);
    }

    internal static unsafe void* CoTaskMemRealloc(void* memory, uint size)
    {
        try
        {
            return (void*)Marshal.ReAllocCoTaskMem((IntPtr)memory, checked((int)size));
        }
        catch (Exception e) when (e is OutOfMemoryException || e is OverflowException)
        {
            return null;
        }
    }

    internal static unsafe void VariantInit(tagVARIANT* variant)
    {
        *(ushort*)variant = 0;
    }

    internal static unsafe int VariantClear(tagVARIANT* variant)
    {
        // This frees only a BSTR. Windows' VariantClear also releases interfaces and destroys
        // arrays.
        if (*(ushort*)variant == VT_BSTR)
        {
            Marshal.FreeBSTR(*(IntPtr*)((byte*)variant + 8));
        }
        *(ushort*)variant = 0;
        return 0;
    }

    internal static unsafe int VariantCopy(tagVARIANT* dst, tagVARIANT* src)
    {
        VariantClear(dst);
        *dst = *src;
        // Only a BSTR is duplicated. Windows' VariantCopy also calls AddRef on interfaces and
        // copies arrays.
        if (*(ushort*)src == VT_BSTR)
        {
            *(IntPtr*)((byte*)dst + 8) = Marshal.StringToBSTR(Marshal.PtrToStringBSTR(*(IntPtr*)((byte*)src + 8)));
        }
        return 0;
    }

    internal static int CoSuspendClassObjects()
    {
        NoteStandInCall("CoSuspendClassObjects");
        return 0;
    }
}

// Stand-in for Win32's kernel32: interlocked counts, critical sections, strings, code pages, kernel
// objects (events, semaphores, threads) and the last error, handed on to .NET. A handle is a
// GCHandle to the .NET object that does the work.
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

// +0 the GCHandle of the object locked with Monitor, which is re-entrant as a critical section is.
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct _RTL_CRITICAL_SECTION { }

internal partial class Module1
{
    [ThreadStatic] private static uint lastError;

    private static unsafe object HandleTarget(void* handle)
    {
        return GCHandle.FromIntPtr((IntPtr)handle).Target;
    }

    private static unsafe void* NewHandle(object target)
    {
        return (void*)GCHandle.ToIntPtr(GCHandle.Alloc(target));
    }

    internal static unsafe int InterlockedIncrement(int* addend)
    {
        return Interlocked.Increment(ref *addend);
    }

    internal static unsafe int InterlockedDecrement(int* addend)
    {
        return Interlocked.Decrement(ref *addend);
    }

    internal static unsafe void InitializeCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        *(void**)section = NewHandle(new object());
    }

    internal static unsafe void EnterCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        Monitor.Enter(HandleTarget(*(void**)section));
    }

    internal static unsafe void LeaveCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        Monitor.Exit(HandleTarget(*(void**)section));
    }

    internal static unsafe void DeleteCriticalSection(_RTL_CRITICAL_SECTION* section)
    {
        GCHandle.FromIntPtr((IntPtr)(*(void**)section)).Free();
        *(void**)section = null;
    }

    internal static uint GetLastError()
    {
        return lastError;
    }

    internal static unsafe int lstrlenA(sbyte* text)
    {
        return MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)text).Length;
    }

    internal static unsafe int lstrlenW(char* text)
    {
        return MemoryMarshal.CreateReadOnlySpanFromNullTerminated(text).Length;
    }

    internal static unsafe int MultiByteToWideChar(uint codePage, uint flags, sbyte* src, int srcLen, char* dst, int dstLen)
    {
        // Code page 0 is taken as UTF-8, not the system ANSI code page, and flags are ignored.
        Encoding encoding = codePage == 0u ? Encoding.UTF8 : Encoding.GetEncoding((int)codePage);
        if (srcLen < 0)
        {
            srcLen = lstrlenA(src) + 1;
        }
        int length = encoding.GetCharCount((byte*)src, srcLen);
        if (dst == null || dstLen == 0)
        {
            return length;
        }
        if (dstLen < length)
        {
            lastError = 122u;
            return 0;
        }
        return encoding.GetChars((byte*)src, srcLen, dst, dstLen);
    }

    internal static unsafe uint WaitForSingleObject(void* handle, uint milliseconds)
    {
        return WaitForMultipleObjects(1u, &handle, 0, milliseconds);
    }

    /// <summary>
    /// waitAll is ignored: this always waits for any one handle, where Win32 waits for all when it
    /// is set.
    /// </summary>
    internal static unsafe uint WaitForMultipleObjects(uint count, void** handles, int waitAll, uint milliseconds)
    {
        var waitHandles = new WaitHandle[count];
        for (int i = 0; i < count; i++)
        {
            waitHandles[i] = (WaitHandle)HandleTarget(handles[i]);
        }
        return (uint)WaitHandle.WaitAny(waitHandles, milliseconds == uint.MaxValue ? Timeout.Infinite : (int)milliseconds);
    }

    internal static unsafe int SetEvent(void* handle)
    {
        return ((EventWaitHandle)HandleTarget(handle)).Set() ? 1 : 0;
    }

    internal static unsafe int CloseHandle(void* handle)
    {
        GCHandle gcHandle = GCHandle.FromIntPtr((IntPtr)handle);
        ((WaitHandle)gcHandle.Target).Dispose();
        gcHandle.Free();
        return 1;
    }

    /// <summary>
    /// Checks only for null; Win32 probes the whole range.
    /// </summary>
    internal static unsafe int IsBadWritePtr(void* memory, uint size)
    {
        return memory == null ? 1 : 0;
    }

    /// <summary>
    /// Does nothing without a debugger; Win32 raises a breakpoint exception either way.
    /// </summary>
    internal static void DebugBreak()
    {
        if (Debugger.IsAttached)
        {
            Debugger.Break();
        }
    }

    internal static uint GetCurrentThreadId()
    {
        return (uint)Environment.CurrentManagedThreadId;
    }

    internal static unsafe void* CreateEventA(void* attributes, int manualReset, int initialState, sbyte* name)
    {
        return NewHandle(new EventWaitHandle(initialState != 0, manualReset != 0 ? EventResetMode.ManualReset : EventResetMode.AutoReset));
    }

    internal static unsafe void* CreateSemaphoreA(void* attributes, int initialCount, int maximumCount, sbyte* name)
    {
        return NewHandle(new Semaphore(initialCount, maximumCount));
    }

    internal static unsafe int ReleaseSemaphore(void* handle, int releaseCount, int* previousCount)
    {
        int previous = ((Semaphore)HandleTarget(handle)).Release(releaseCount);
        if (previousCount != null)
        {
            *previousCount = previous;
        }
        return 1;
    }

    /// <summary>
    /// Stack size and creation flags are ignored, so a suspended start is not honoured; the handle
    /// is an event set when the routine returns, and the routine's result is dropped.
    /// </summary>
    internal static unsafe void* CreateThread(void* attributes, uint stackSize, delegate*<void*, uint> startAddress, void* parameter, uint creationFlags, uint* threadId)
    {
        var finished = new ManualResetEvent(false);
        var thread = new Thread(() =>
        {
            try
            {
                startAddress(parameter);
            }
            finally
            {
                finished.Set();
            }
        });
        thread.IsBackground = true;
        thread.Start();
        if (threadId != null)
        {
            *threadId = (uint)thread.ManagedThreadId;
        }
        return NewHandle(finished);
    }
}

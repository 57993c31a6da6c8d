// Stand-in for Win32's user32: character stepping (ANSI taken as UTF-8, as MultiByteToWideChar takes
// it) and a message queue for each thread id, handed on to .NET's BlockingCollection.
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

// +8 message, +16 wParam, +24 lParam.
[StructLayout(LayoutKind.Sequential, Size = 48)] internal struct tagMSG { }

internal partial class Module1
{
    private static readonly ConcurrentDictionary<uint, BlockingCollection<(uint Message, uint WParam, int LParam)>> threadMessageQueues = new();

    private static BlockingCollection<(uint Message, uint WParam, int LParam)> ThreadMessageQueue(uint threadId)
    {
        return threadMessageQueues.GetOrAdd(threadId, _ => new BlockingCollection<(uint, uint, int)>());
    }

    internal static unsafe sbyte* CharNextA(sbyte* text)
    {
        if (*text == 0)
        {
            return text;
        }
        do
        {
            text++;
        }
        while ((*text & 0xC0) == 0x80);
        return text;
    }

    internal static int PostThreadMessageA(uint threadId, uint msg, uint wParam, int lParam)
    {
        ThreadMessageQueue(threadId).Add((msg, wParam, lParam));
        return 1;
    }

    internal static unsafe int GetMessageA(tagMSG* msg, void* hWnd, uint msgFilterMin, uint msgFilterMax)
    {
        (uint message, uint wParam, int lParam) = ThreadMessageQueue(GetCurrentThreadId()).Take();
        *(uint*)((byte*)msg + 8) = message;
        *(nuint*)((byte*)msg + 16) = wParam;
        *(nint*)((byte*)msg + 24) = lParam;
        return message == 18u ? 0 : 1;
    }
}

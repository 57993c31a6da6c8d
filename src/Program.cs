/*
 * Builds the native module and asynchronous I/O manager blocks in zeroed memory and fills their
 * fields by byte offset. Before the monitor thread receives the module block, that block records
 * this thread's id and an auto-reset event. The manager block holds a critical section, a
 * manual-reset event and a semaphore before it goes to the worker thread. After the loop ends,
 * Main sets that event and waits for the worker to exit.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// The server's WinMain. -RegServer and -UnregServer update the registry and end with its
    /// HRESULT. Otherwise it starts the idle-shutdown monitor and the asynchronous I/O worker,
    /// registers the class objects and pumps this thread's messages until WM_QUIT.
    /// </summary>
    internal static unsafe int Main(string[] args)
    {
        var module = (CExeModule*)calloc(1u, (uint)sizeof(CExeModule));
        *(int*)((byte*)module + 48) = (int)GetCurrentThreadId();
        *(void**)((byte*)module + 52) = CreateEventA(null, 0, 0, null);

        sbyte* commandLine = (sbyte*)Marshal.StringToHGlobalAnsi(string.Join(" ", args));
        fixed (byte* separators = "-/"u8, registryResource = "REGISTRY"u8)
        {
            for (sbyte* token = FindOneOf(commandLine, (sbyte*)separators); token != null; token = FindOneOf(token, (sbyte*)separators))
            {
                // Only the token's first word is compared, so a token "RegServer foo" yields
                // "RegServer". Any other option is skipped and the scan goes on.
                string option = new string(token).Split(' ')[0];
                int register = option.Equals("RegServer", StringComparison.OrdinalIgnoreCase) ? 1 : option.Equals("UnregServer", StringComparison.OrdinalIgnoreCase) ? 0 : -1;
                if (register >= 0)
                {
                    // The registrar's HRESULT becomes the exit code, and no thread or class object
                    // has been started yet.
                    return ModuleUpdateRegistryFromResource((ATL.CComModule*)module, (sbyte*)registryResource, register, null);
                }
            }
        }

        CreateThread(null, 0u, &MonitorProc, module, 0u, null);

        var asyncIOMgr = (CAsyncIOMgr*)calloc(1u, (uint)sizeof(CAsyncIOMgr));
        // The critical section sits at offset 0 of the manager, so the block's own address serves
        // as it.
        InitializeCriticalSection((_RTL_CRITICAL_SECTION*)asyncIOMgr);
        *(void**)((byte*)asyncIOMgr + 44) = CreateEventA(null, 1, 0, null);
        *(void**)((byte*)asyncIOMgr + 52) = CreateSemaphoreA(null, 0, int.MaxValue, null);
        // The handle is kept so that Main can wait for this thread at shutdown.
        void* asyncIOWorker = CreateThread(null, 0u, &AsyncIOThreadProc, asyncIOMgr, 0u, null);

        // This is a one-entry object map. The COM module's fields at two and three pointer widths
        // bound it as first entry and one past the last.
        var objectMap = (ATL._ATL_OBJMAP_ENTRY30**)calloc(1u, (uint)sizeof(void*));
        objectMap[0] = (ATL._ATL_OBJMAP_ENTRY30*)calloc(1u, (uint)sizeof(ATL._ATL_OBJMAP_ENTRY30));
        var comModule = (ATL._ATL_COM_MODULE70*)calloc(1u, (uint)sizeof(ATL._ATL_COM_MODULE70));
        *(void**)((byte*)comModule + 2 * sizeof(void*)) = objectMap;
        *(void**)((byte*)comModule + 3 * sizeof(void*)) = objectMap + 1;
        RegisterClassObjects(comModule, 4u, 1u);

        tagMSG msg;
        // GetMessageA returns 0 only for WM_QUIT, so the empty body pumps messages until then.
        while (GetMessageA(&msg, null, 0u, 0u) != 0)
        {
        }

        SetEvent(*(void**)((byte*)asyncIOMgr + 44));
        // uint.MaxValue is INFINITE, so this blocks until the worker ends.
        WaitForSingleObject(asyncIOWorker, uint.MaxValue);
        return 0;
    }
}

/*
 * Runs Main end to end and checks the idle shutdown that follows the last unlock. The registration
 * switches, in either case and with - or /, only update the registry from the REGISTRY resource.
 * With no switch Main registers class objects and runs until WM_QUIT. MonitorProc uses the
 * CExeModule's thread id at offset 48 and its event at 52.
 */
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

[Collection("StandInCalls")]
public unsafe class StartTests
{
    [Fact]
    public void MainRegistersUnregistersAndRunsUntilQuit()
    {
        Module1.StandInCalls.Clear();
        // Each switch returns 0 at once and logs one registry update: 1 registers and 0
        // unregisters.
        Assert.Equal(0, Module1.Main(new[] { "-RegServer" }));
        Assert.Equal(0, Module1.Main(new[] { "/unregserver" }));
        Assert.Equal(new[] { "AtlModuleUpdateRegistryFromResource REGISTRY 1", "AtlModuleUpdateRegistryFromResource REGISTRY 0" }, Module1.StandInCalls.ToArray());

        int result = -1;
        var server = new Thread(() => result = Module1.Main(new string[0]));
        server.Start();
        // Message 18 is WM_QUIT. It ends Main's loop, Main returns 0, and by then class objects
        // have been registered with flags 4 and 1.
        Module1.PostThreadMessageA((uint)server.ManagedThreadId, 18u, 0u, 0);
        Assert.True(server.Join(10000));
        Assert.Equal(0, result);
        Assert.Contains(Module1.StandInCalls, call => call.StartsWith("ObjMapEntryRegisterClassObject ") && call.EndsWith(" 4 1"));
    }

    [Fact]
    public void LastUnlockQuitsAfterTheIdleWindowUnlessLockedAgain()
    {
        var module = (CExeModule*)NativeMemory.AllocZeroed((nuint)sizeof(CExeModule));
        *(int*)((byte*)module + 48) = (int)Module1.GetCurrentThreadId();
        *(void**)((byte*)module + 52) = Module1.CreateEventA(null, 0, 0, null);
        Module1.CreateThread(null, 0u, &Module1.MonitorProc, module, 0u, null);

        // Dropping the count to 0 signals the monitor, and relocking within the window cancels
        // that shutdown, so 4.5 s later the count is still 1.
        Assert.Equal(1, Module1.ExeModuleLock(module));
        Assert.Equal(0, Module1.ExeModuleUnlock(module));
        Thread.Sleep(1000);
        Module1.ExeModuleLock(module);
        Thread.Sleep(4500);
        Assert.Equal(1, Module1.ModuleGetLockCount((ATL.CAtlModule*)module));
        // The final unlock starts a new idle wait. Between 4.5 and 9 s later the monitor suspends
        // class objects and ends this thread's queue, so GetMessageA returns 0.
        Module1.ExeModuleUnlock(module);
        var idle = Stopwatch.StartNew();

        tagMSG msg;
        Assert.Equal(0, Module1.GetMessageA(&msg, null, 0u, 0u));
        Assert.InRange(idle.ElapsedMilliseconds, 4500, 9000);
        Assert.Contains("CoSuspendClassObjects", Module1.StandInCalls);
    }
}

/*
 * Checks the asynchronous I/O path through the calls it notes in StandInCalls. One test links two
 * refresh transactions into a hand-built queue and starts AsyncIOThreadProc on a worker thread. It
 * then checks that both reach the group in order, that the worker keeps waiting once the queue is
 * empty, and that the shutdown event ends it with first and last cleared. The other test hands one
 * int array to four execute routines and checks which slots each passes on. Both share
 * StandInCalls, so the xUnit collection keeps them from running in parallel with the rest of that
 * collection.
 */
using System.Threading;
using Xunit;

[Collection("StandInCalls")]
public unsafe class AsyncIoTests
{
    [Fact]
    public void WorkerRunsQueuedTransactionsInOrderUntilShutdown()
    {
        var refresh = (CRefreshTransaction*)Module1.calloc(1u, (uint)sizeof(CRefreshTransaction));
        *(delegate*<CRefreshTransaction*, int>*)refresh = &Module1.RefreshTransactionExecute;
        Assert.Equal(0, Module1.RefreshTransactionInit(refresh, 7u, (COPCGroup*)16, 3u, 2));
        var refresh2 = (CRefresh2Transaction*)Module1.calloc(1u, (uint)sizeof(CRefresh2Transaction));
        *(delegate*<CRefresh2Transaction*, int>*)refresh2 = &Module1.Refresh2TransactionExecute;
        Assert.Equal(0, Module1.Refresh2TransactionInit(refresh2, 8u, (COPCGroup*)32, 4u, 1));

        var queue = (CTransactionQueue*)Module1.calloc(1u, (uint)sizeof(CTransactionQueue));
        Module1.InitializeCriticalSection((_RTL_CRITICAL_SECTION*)queue);
        void* shutdown = *(void**)((byte*)queue + 44) = Module1.CreateEventA(null, 1, 0, null);
        void* requests = *(void**)((byte*)queue + 52) = Module1.CreateSemaphoreA(null, 0, 10, null);
        *(void**)((byte*)queue + 24) = refresh;
        *(void**)((byte*)refresh + 8) = refresh2;
        *(void**)((byte*)queue + 32) = refresh2;
        // The semaphore starts at 0 and counts the two transactions linked by hand above.
        Module1.ReleaseSemaphore(requests, 2, null);

        Module1.StandInCalls.Clear();
        void* worker = Module1.CreateThread(null, 0u, &Module1.AsyncIOThreadProc, queue, 0u, null);
        Assert.True(SpinWait.SpinUntil(() => Module1.StandInCalls.Count == 2, 5000));
        // 258 is WaitHandle.WaitTimeout: with the queue empty, the worker must still be waiting.
        Assert.Equal(258u, Module1.WaitForSingleObject(worker, 100u));
        Module1.SetEvent(shutdown);
        Assert.Equal(0u, Module1.WaitForSingleObject(worker, 5000u));
        // Group 16, connection 3, source 2 and id 7 from RefreshTransactionInit come out in
        // GroupAsyncRefresh's argument order.
        Assert.Equal(new[] { "GroupAsyncRefresh 16 3 2 7", "GroupAsyncRefresh2 32 1 8" }, Module1.StandInCalls.ToArray());
        Assert.True(*(void**)((byte*)queue + 24) == null && *(void**)((byte*)queue + 32) == null);
    }

    [Fact]
    public void ReadAndWriteTransactionsHandTheirFieldsToTheGroup()
    {
        // Ints 4 to 6 hold id 40, group 50 and connection 60; 70 at int 7 appears in no expected
        // call.
        int* fields = stackalloc int[11] { 0, 0, 0, 0, 40, 50, 60, 70, 80, 90, 100 };
        Module1.StandInCalls.Clear();
        Module1.ReadTransactionExecute((CReadTransaction*)fields);
        Module1.Read2TransactionExecute((CRead2Transaction*)fields);
        Module1.WriteTransactionExecute((CWriteTransaction*)fields);
        Module1.Write2TransactionExecute((CWrite2Transaction*)fields);
        Assert.Equal(new[] { "GroupAsyncRead 50 60 80 90 100 40", "GroupAsyncRead2 50 40 80 90", "GroupAsyncWrite 50 60 80 90 100 40", "GroupAsyncWrite2 50 40 80 90 100" },
            Module1.StandInCalls.ToArray());
    }
}

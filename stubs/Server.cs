// Plain stand-ins for the parts of the server that are not in this source: the OPC group's
// asynchronous work, the address space's access-path browse, the creators and destructors of the
// server's COM object. Each notes what it was asked, in the order asked, and does no more.
using System.Collections.Concurrent;

internal partial class Module1
{
    internal static readonly ConcurrentQueue<string> StandInCalls = new();

    internal static void NoteStandInCall(string call)
    {
        StandInCalls.Enqueue(call);
    }

    internal static int GroupAsyncRead(int group, uint dwConnection, int dwSource, uint dwCount, int phServer, uint dwTransactionID)
    {
        NoteStandInCall($"GroupAsyncRead {group} {dwConnection} {dwSource} {dwCount} {phServer} {dwTransactionID}");
        return 0;
    }

    internal static int GroupAsyncRead2(int group, uint dwTransactionID, uint dwCount, int phServer)
    {
        NoteStandInCall($"GroupAsyncRead2 {group} {dwTransactionID} {dwCount} {phServer}");
        return 0;
    }

    internal static int GroupAsyncWrite(int group, uint dwConnection, uint dwCount, int phServer, int pItemValues, uint dwTransactionID)
    {
        NoteStandInCall($"GroupAsyncWrite {group} {dwConnection} {dwCount} {phServer} {pItemValues} {dwTransactionID}");
        return 0;
    }

    internal static int GroupAsyncWrite2(int group, uint dwTransactionID, uint dwCount, int phServer, int pItemValues)
    {
        NoteStandInCall($"GroupAsyncWrite2 {group} {dwTransactionID} {dwCount} {phServer} {pItemValues}");
        return 0;
    }

    internal static int GroupAsyncRefresh(int group, uint dwConnection, int dwSource, uint dwTransactionID)
    {
        NoteStandInCall($"GroupAsyncRefresh {group} {dwConnection} {dwSource} {dwTransactionID}");
        return 0;
    }

    internal static int GroupAsyncRefresh2(int group, int dwSource, uint dwTransactionID)
    {
        NoteStandInCall($"GroupAsyncRefresh2 {group} {dwSource} {dwTransactionID}");
        return 0;
    }

    internal static unsafe int AddrSpaceBrowseAccessPaths(int addressSpace, char* szItemID, IEnumString** ppIEnumString)
    {
        *ppIEnumString = null;
        return unchecked((int)0x80004001);
    }

    internal static unsafe int CreateServerObject(void* pv, _GUID* riid, void** ppv)
    {
        *ppv = null;
        return unchecked((int)0x80040111);
    }

    internal static unsafe int CreateAggregatedServerObject(void* pv, _GUID* riid, void** ppv)
    {
        *ppv = null;
        return unchecked((int)0x80040110);
    }

    internal static unsafe void DestroyObject(ATL.hb* self)
    {
    }

    internal static unsafe void DestroyCOPCServer(COPCServer* self)
    {
    }
}

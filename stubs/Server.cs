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

    internal static int csr(int group, uint dwConnection, int dwSource, uint dwCount, int phServer, uint dwTransactionID)
    {
        NoteStandInCall($"csr {group} {dwConnection} {dwSource} {dwCount} {phServer} {dwTransactionID}");
        return 0;
    }

    internal static int css(int group, uint dwTransactionID, uint dwCount, int phServer)
    {
        NoteStandInCall($"css {group} {dwTransactionID} {dwCount} {phServer}");
        return 0;
    }

    internal static int cst(int group, uint dwConnection, uint dwCount, int phServer, int pItemValues, uint dwTransactionID)
    {
        NoteStandInCall($"cst {group} {dwConnection} {dwCount} {phServer} {pItemValues} {dwTransactionID}");
        return 0;
    }

    internal static int csu(int group, uint dwTransactionID, uint dwCount, int phServer, int pItemValues)
    {
        NoteStandInCall($"csu {group} {dwTransactionID} {dwCount} {phServer} {pItemValues}");
        return 0;
    }

    internal static int csv(int group, uint dwConnection, int dwSource, uint dwTransactionID)
    {
        NoteStandInCall($"csv {group} {dwConnection} {dwSource} {dwTransactionID}");
        return 0;
    }

    internal static int csw(int group, int dwSource, uint dwTransactionID)
    {
        NoteStandInCall($"csw {group} {dwSource} {dwTransactionID}");
        return 0;
    }

    internal static unsafe int bll(int addressSpace, char* szItemID, IEnumString** ppIEnumString)
    {
        *ppIEnumString = null;
        return unchecked((int)0x80004001);
    }

    internal static unsafe int btq(void* pv, _GUID* riid, void** ppv)
    {
        *ppv = null;
        return unchecked((int)0x80040111);
    }

    internal static unsafe int btr(void* pv, _GUID* riid, void** ppv)
    {
        *ppv = null;
        return unchecked((int)0x80040110);
    }

    internal static unsafe void btm(ATL.hb* h)
    {
    }

    internal static unsafe void daz(COPCServer* h)
    {
    }
}

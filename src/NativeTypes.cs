using System.Runtime.InteropServices;

// The server's own native types, reached through raw byte offsets as the module reads them. Sizes
// are what those offsets need on a 64-bit build; a type that is only passed on has no fields here.

// +0 the execute routine (delegate*<CTransaction*, int>), +8 the next transaction in its queue,
// int 4 transaction id, int 5 group, int 6 connection, int 8 on the kind's own fields.
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct CTransaction { }
[StructLayout(LayoutKind.Sequential, Size = 44)] internal struct CReadTransaction { }
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct CRead2Transaction { }
[StructLayout(LayoutKind.Sequential, Size = 44)] internal struct CWriteTransaction { }
[StructLayout(LayoutKind.Sequential, Size = 44)] internal struct CWrite2Transaction { }
[StructLayout(LayoutKind.Sequential, Size = 36)] internal struct CRefreshTransaction { }
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct CRefresh2Transaction { }

// +0 critical section, +24 first and +32 last queued transaction, +44 the shutdown event and
// +52 the semaphore counting queued transactions.
[StructLayout(LayoutKind.Sequential, Size = 60)] internal struct CTransactionQueue { }

// +0 its CTransactionQueue.
[StructLayout(LayoutKind.Sequential, Size = 60)] internal struct CAsyncIOMgr { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct CUpdateQueueElem { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct COPCGroup { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct COPCServer { }

// +8 lock count, +48 main thread id, +52 shutdown event handle, +60 activity byte.
[StructLayout(LayoutKind.Sequential, Size = 64)] internal struct CExeModule { }

// +4 critical section.
[StructLayout(LayoutKind.Sequential, Size = 28)] internal struct CCriticalSection { }

// +0 recursion count, +4 the locked critical section's pointer.
[StructLayout(LayoutKind.Sequential, Size = 12)] internal struct RecursiveLock { }

// +0 name, +8 child list (std.af*, null for a leaf), +16 access rights, +20 VARTYPE.
[StructLayout(LayoutKind.Sequential, Size = 24)] internal struct CAddrNode { }

// +12 root CAddrNode*.
[StructLayout(LayoutKind.Sequential, Size = 20)] internal struct CAddrSpace { }

// +8 critical section with its delete flag at +32, +36 the address space's handle.
[StructLayout(LayoutKind.Sequential, Size = 40)] internal struct COPCBrowseServerAddressSpace { }
[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct LPOLESTRLessThan { }

// +52 int 13.
[StructLayout(LayoutKind.Sequential, Size = 56)] internal struct CExpression { }

// Every data kind: bools at +36 and +44, limits flag +48, limits +52 and +56, value CComVariant
// at +88, COB id at +120.
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpenData { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct COPCAnalData { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpen401Data { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpen404Data { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpenS2BData { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CLMBData { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CELMBData { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpenEmergencyData { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpenBootUpData { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpenNodeGuardInterval { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpenSYNCInterval { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpenSYNCData { }
[StructLayout(LayoutKind.Sequential, Size = 124)] internal struct CCanOpenNMTData { }

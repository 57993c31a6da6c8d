// Stand-in for Win32's advapi32 registry: an in-memory registry keyed by key handle and value name,
// holding the type and the bytes written, so that what was written can be read back.
using System;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 1)] internal struct HKEY__ { }

internal partial class Module1
{
    internal static readonly ConcurrentDictionary<(IntPtr Key, string Name), (uint Type, byte[] Data)> RegistryValues = new();

    internal static unsafe int RegSetValueExA(HKEY__* hKey, sbyte* lpValueName, uint reserved, uint dwType, byte* lpData, uint cbData)
    {
        RegistryValues[((IntPtr)hKey, new string(lpValueName))] = (dwType, new ReadOnlySpan<byte>(lpData, (int)cbData).ToArray());
        return 0;
    }

    internal static unsafe int RegCloseKey(HKEY__* hKey)
    {
        // ERROR_INVALID_HANDLE for no key; the values stay readable after the handle is closed.
        return hKey == null ? 6 : 0;
    }
}

/*
 * Exercises native string helpers through raw pointers in unsafe code: ANSI-to-wide conversion,
 * wide duplication and bounded copy, moving a conversion buffer between a caller's fixed buffer
 * and other memory, and turning Win32 error codes into HRESULTs. Managed data is pinned with fixed
 * or stackalloc before each call into Module1.
 */
using System.Runtime.InteropServices;
using System.Text;
using Xunit;

public unsafe class StringTests
{
    [Fact]
    public void AnsiToWideReadsBackFromInlineAndHeapBuffers()
    {
        ATL.CA2W shortName = default, longName = default;
        // The u8 literal keeps a null terminator after its bytes in memory, so the native side can
        // find the end of the text.
        fixed (byte* text = "Node1.Value"u8)
        {
            Module1.CA2WInit(&shortName, (sbyte*)text, 0u);
        }
        Assert.Equal("Node1.Value", new string(Module1.CA2WString(&shortName)));
        Module1.DestroyCA2W(&shortName);

        // A 200-character name plus a non-ASCII character checks the longer case and that the
        // converted text round-trips exactly.
        string name = new string('x', 200) + "\u00e9";
        fixed (byte* text = Encoding.UTF8.GetBytes(name + "\0"))
        {
            Module1.CA2WInit(&longName, (sbyte*)text, 0u);
        }
        Assert.Equal(name, new string(Module1.CA2WString(&longName)));
        Module1.DestroyCA2W(&longName);
    }

    [Fact]
    public void WideCopiesAndDuplicates()
    {
        fixed (char* name = "Node1")
        {
            char* source = name, duplicate;
            Assert.Equal(0, Module1.DuplicateTaskMemString(&duplicate, &source));
            Assert.Equal("Node1", new string(duplicate));
            Assert.Equal("Node1", new string(Module1.StrDupA(name)));

            char* target = stackalloc char[6];
            // Size 6 holds five characters plus the terminator, so the copy succeeds; size 5 has
            // no room for the terminator and returns false.
            Assert.True(Module1.ocscpy_s(target, 6u, name));
            Assert.Equal("Node1", new string(target));
            Assert.False(Module1.ocscpy_s(target, 5u, name));
        }
    }

    [Fact]
    public void ConversionBufferMovesBetweenFixedAndHeap()
    {
        char* fixedBuffer = stackalloc char[4];
        char* buffer = fixedBuffer;
        // Asking for 10 characters exceeds the 4-character fixed buffer, so the pointer moves
        // elsewhere; growing to 20 keeps buffer[9], and 3 fits back in the fixed buffer.
        Module1.AllocateConversionBuffer(&buffer, 10, fixedBuffer, 4);
        Assert.True(buffer != fixedBuffer);
        buffer[9] = 'x';
        Module1.AllocateConversionBuffer(&buffer, 20, fixedBuffer, 4);
        Assert.Equal('x', buffer[9]);
        Module1.AllocateConversionBuffer(&buffer, 3, fixedBuffer, 4);
        Assert.True(buffer == fixedBuffer);
        var error = Assert.Throws<COMException>(() => Module1.AllocateConversionBuffer(null, 1, (char*)1, 4));
        Assert.Equal(unchecked((int)0x80070057), error.HResult);
    }

    [Fact]
    public void Win32ErrorsBecomeHResults()
    {
        char* target = stackalloc char[2];
        fixed (byte* text = "abc"u8)
        {
            // Four bytes (abc plus terminator) do not fit in two characters, so conversion returns
            // 0 and sets the last error read below.
            Assert.Equal(0, Module1.MultiByteToWideChar(0u, 0u, (sbyte*)text, 4, target, 2));
        }
        Assert.Equal(unchecked((int)0x8007007A), Module1.HResultFromLastError());
        Assert.Equal(unchecked((int)0x8007007A), Assert.Throws<COMException>(() => Module1.ThrowLastWin32Error()).HResult);
        // Win32 code 5 becomes 0x80070005, 0 stays 0, and a value already shaped like an HRESULT
        // passes through unchanged.
        Assert.Equal(unchecked((int)0x80070005), Module1.HResultFromWin32(5u));
        Assert.Equal(0, Module1.HResultFromWin32(0u));
        Assert.Equal(unchecked((int)0x80004005), Module1.HResultFromWin32(0x80004005u));
    }
}

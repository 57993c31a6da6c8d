/*
 * Checks critical-section wrappers: recursive locking, a full release that another thread can see,
 * and auto-delete sections that are deleted only once. The section lives at offset 4 of a
 * CCriticalSection. SectionOwner puts sections at offsets 0, 4 and 8, each with a flag byte 24
 * bytes past its start.
 */
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

public unsafe class LockTests
{
    /// <summary>
    /// Returns whether another thread could enter and leave within 2 s. False means this thread
    /// still holds the section.
    /// </summary>
    private static bool EnteredFromAnotherThread(_RTL_CRITICAL_SECTION* section)
    {
        var other = new Thread(() =>
        {
            Module1.EnterCriticalSection(section);
            Module1.LeaveCriticalSection(section);
        });
        other.Start();
        return other.Join(2000);
    }

    [Fact]
    public void CriticalSectionsLockRecursivelyAndUnlockFully()
    {
        var section = stackalloc CCriticalSection[1];
        var lockSection = (_RTL_CRITICAL_SECTION*)((byte*)section + 4);
        Assert.Equal(0, Module1.ComCriticalSectionInit((ATL.CComCriticalSection*)lockSection));
        // The same thread locks twice, unlocks once and locks again, so the recursion depth is 2
        // when RecursiveLockReleaseAll runs.
        Assert.Equal(1, Module1.CriticalSectionLock(section, uint.MaxValue));
        Assert.Equal(1, Module1.CriticalSectionLock(section, uint.MaxValue));
        Assert.Equal(1, Module1.CriticalSectionUnlock(section));
        Module1.CriticalSectionLock(section, uint.MaxValue);

        // The recursive lock keeps its count at 0 and the section pointer at 4. With count 2 the
        // release must leave the section twice and zero the count, or the other thread would
        // block.
        var recursiveLock = stackalloc byte[12];
        *(int*)recursiveLock = 2;
        *(_RTL_CRITICAL_SECTION**)(recursiveLock + 4) = lockSection;
        Module1.RecursiveLockReleaseAll((RecursiveLock*)recursiveLock);
        Assert.Equal(0, *(int*)recursiveLock);
        Assert.True(EnteredFromAnotherThread(lockSection));

        Module1.DestroyComAutoCriticalSection((ATL.CComAutoCriticalSection*)lockSection);
        // Destroying the section leaves its first pointer null.
        Assert.True(*(void**)lockSection == null);
    }

    private static byte* SectionOwner(int sectionOffset)
    {
        var owner = (byte*)NativeMemory.AllocZeroed(40);
        Module1.InitializeCriticalSection((_RTL_CRITICAL_SECTION*)(owner + sectionOffset));
        // The loop below runs each destroy twice. Afterwards every flag is 0 and every section's
        // first pointer is null.
        owner[sectionOffset + 24] = 1;
        return owner;
    }

    [Fact]
    public void AutoDeleteSectionsAreDeletedOnce()
    {
        byte* section = SectionOwner(0), wrapper = SectionOwner(4), browser = SectionOwner(8);
        for (int i = 0; i < 2; i++)
        {
            Module1.DestroyComAutoDeleteCriticalSection((ATL.CComAutoDeleteCriticalSection*)section);
            Module1.bow((ATL.bc*)wrapper);
            Module1.DestroyBrowseServerAddressSpace((COPCBrowseServerAddressSpace*)browser);
        }
        Assert.Equal((0, 0, 0), (section[24], wrapper[28], browser[32]));
        Assert.True(*(void**)section == null && *(void**)(wrapper + 4) == null && *(void**)(browser + 8) == null);
    }
}

/*
 * Checks the tray, handle-array, memory-copy, date and reference-count code by building zeroed
 * structs, writing and reading fields at raw byte offsets, and comparing return values, fields and
 * console output. The tray tests go through the stub's static icon set and message table, which
 * all tests share. Offsets 88 and 96 hold the icon data's hWnd and uFlags.
 */
using System;
using System.IO;
using ATL;
using Xunit;

public unsafe class Tests
{
    // A tray with its own window handle, shown with the saved flags 7.
    static CSystemTray NewTray(int hWnd)
    {
        // Each test passes a different hWnd because the stub keeps added icons in one static set,
        // so reusing an earlier pair would make the add fail.
        CSystemTray tray = default;
        *(int*)((byte*)&tray + 88) = hWnd;
        *(int*)((byte*)&tray + 1120) = 7;
        return tray;
    }

    static uint TaskbarCreated()
    {
        // Registering the same name again returns the same number, so every call yields one and
        // the same message.
        fixed(char* name = "TaskbarCreated")
            return Module1.RegisterWindowMessageW(name);
    }

    [Fact]
    public void BalloonShowsOnlyWhenEnabled()
    {
        CSystemTray tray = NewTray(1);
        byte* fields = (byte*)&tray;
        *(int*)(fields + 1056) = 1;
        // TaskbarCreated puts the icon into the stub's set before output is captured, so the
        // balloon that follows finds it there.
        Module1.WindowProc(&tray, TaskbarCreated(), 0, 0);
        var output = new StringWriter();
        Console.SetOut(output);
        fixed(char* text = "Disk full", title = "Warning")
        {
            Assert.Equal(1, Module1.ShowBalloonTip(&tray, text, title, 2, 10));
            // The icon data starts at 84 (its hWnd, at offset 4, sits at 88), so 372 is szInfo at
            // 84 + 288; its first char reads 0 after the call.
            Assert.Equal(0, *(short*)(fields + 372));
            *(int*)(fields + 1056) = 0;
            // With 1056 cleared the call returns 0 and prints nothing, so the captured text holds
            // only the first balloon.
            Assert.Equal(0, Module1.ShowBalloonTip(&tray, text, title, 2, 10));
        }
        // The 10 passed in comes out as 10000 ms, and flags 2 arrive unchanged.
        Assert.Equal("Balloon \"Warning\": Disk full (10000 ms, flags 2)" + Environment.NewLine, output.ToString());
    }

    [Fact]
    public void TaskbarCreatedAddsTheIconOnce()
    {
        CSystemTray tray = NewTray(2);
        byte* fields = (byte*)&tray;
        *(int*)(fields + 1052) = 1;
        // The first TaskbarCreated adds the icon with the saved flags 7 copied into uFlags at 96,
        // and 1044 and 1052 both read 0 afterwards.
        Module1.WindowProc(&tray, TaskbarCreated(), 0, 0);
        Assert.Equal(7, *(int*)(fields + 96));
        Assert.Equal((0, 0), (*(int*)(fields + 1044), *(int*)(fields + 1052)));
        // A second TaskbarCreated finds the pair already in the stub's set, the add fails, and
        // both fields read 1.
        Module1.WindowProc(&tray, TaskbarCreated(), 0, 0);
        Assert.Equal((1, 1), (*(int*)(fields + 1044), *(int*)(fields + 1052)));
    }

    [Fact]
    public void WorkAreaChangeAddsOnlyAPendingShownIcon()
    {
        CSystemTray tray = NewTray(3);
        byte* fields = (byte*)&tray;
        *(int*)(fields + 1052) = 1;
        // 0x1A with 47 is WM_SETTINGCHANGE for SPI_SETWORKAREA; with 1044 at 0 it clears the 1052
        // set above, and repeating it changes nothing.
        Module1.WindowProc(&tray, 0x1A, 47, 0);
        Assert.Equal((0, 0), (*(int*)(fields + 1044), *(int*)(fields + 1052)));
        Module1.WindowProc(&tray, 0x1A, 47, 0);
        Assert.Equal((0, 0), (*(int*)(fields + 1044), *(int*)(fields + 1052)));
        *(int*)(fields + 1044) = 1;
        *(int*)(fields + 1052) = 1;
        // With both fields at 1 the message leaves them at 1.
        Module1.WindowProc(&tray, 0x1A, 47, 0);
        Assert.Equal((1, 1), (*(int*)(fields + 1044), *(int*)(fields + 1052)));
    }

    [Fact]
    public void HandlesSaveAndLoadBack()
    {
        HandleArray saved = default, loaded = default;
        // Three elements make the store write a 4-byte count and three 4-byte handles, 16 bytes,
        // exactly the buffer; element 1 is never written here and loads back as 0.
        Module1.SetSize(&saved, 3, -1);
        ((int*)saved.m_pData)[0] = 11;
        ((int*)saved.m_pData)[2] = 33;
        byte* buffer = stackalloc byte[16];
        CArchive ar = new CArchive { m_lpBufCur = buffer, m_lpBufMax = buffer + 16 };
        Module1.SerializeHandleArray(&saved, &ar);
        // m_nMode 1 loads, and the new archive restarts at the buffer start so it reads back what
        // was just stored.
        ar = new CArchive { m_lpBufCur = buffer, m_lpBufMax = buffer + 16, m_nMode = 1 };
        Module1.SerializeHandleArray(&loaded, &ar);
        int* handles = (int*)loaded.m_pData;
        Assert.Equal(new[] { 11, 0, 33 }, new[] { handles[0], handles[1], handles[2] });
    }

    [Fact]
    public void ShortArchiveAndNullBufferThrow()
    {
        HandleArray loaded = default;
        // The addresses are taken outside the lambdas because the address of a captured local
        // cannot be taken inside one.
        HandleArray* handles = &loaded;
        byte* buffer = stackalloc byte[15];
        *(int*)buffer = 3;
        CArchive ar = new CArchive { m_lpBufCur = buffer, m_lpBufMax = buffer + 15, m_nMode = 1 };
        CArchive* archive = &ar;
        Assert.Equal(3, Assert.Throws<IOException>(() => Module1.SerializeHandleArray(handles, archive)).HResult);
        Assert.Throws<ArgumentException>(() => Module1.SerializeHandleElements(archive, null, 1));
    }

    [Fact]
    public void MemoryCopyThrowsWhenTheDestinationIsTooSmall()
    {
        long source = 0x1122334455667788, target = 0;
        long* from = &source, to = &target;
        // Arguments are destination, its size, source and byte count; 8 into 8 copies everything,
        // while 8 into 4 throws.
        Module1.SafeMemoryCopy(to, 8, from, 8);
        Assert.Equal(source, target);
        Assert.Throws<ArgumentException>(() => Module1.SafeMemoryCopy(to, 4, from, 8));
    }

    [Fact]
    public void DateSpanCountsNegativeDatesLinearlyAndMarksOverflow()
    {
        // -1.25 is an OLE date of day -1 plus a quarter day, linearly -0.75, so the span is
        // 45000.5 + 0.75 = 45001.25 with status 0.
        COleDateTime first = new COleDateTime { m_dt = 45000.5 }, second = new COleDateTime { m_dt = -1.25 };
        COleDateTimeSpan span;
        Module1.SubtractDateTimes(&first, &span, &second);
        Assert.Equal((45001.25, 0), (span.m_span, span.m_status));
        // With 3615897 as the first date the span is out of range and the status becomes 1.
        first.m_dt = 3615897;
        Module1.SubtractDateTimes(&first, &span, &second);
        Assert.Equal(1, span.m_status);
    }

    [Fact]
    public void SharedReferencesAreCountedAndReleased()
    {
        // The _bstr_t block is 12 bytes with its count at offset 8; writing the pointer into the
        // struct's first int makes text hold it with count 1.
        int* data = (int*)Module1.malloc(12);
        data[2] = 1;
        _bstr_t text, copy;
        *(int*)&text = (int)data;
        // AddReference copies the pointer and raises the count to 2; ReleaseReference lowers it to
        // 1 and zeroes copy.
        _bstr_t.AddReference(&copy, &text);
        Assert.Equal(((int)data, 2), (*(int*)&copy, data[2]));
        _bstr_t.ReleaseReference(&copy);
        Assert.Equal((0, 1), (*(int*)&copy, data[2]));
        // SharedHandle keeps its count at offset 0 of a 4-byte block, and CopyFrom and
        // ReleaseHandle raise and lower it the same way.
        int* block = (int*)Module1.malloc(4);
        *block = 1;
        SharedHandle handle, shared;
        *(int*)&handle = (int)block;
        SharedHandle.CopyFrom(&shared, &handle);
        Assert.Equal(((int)block, 2), (*(int*)&shared, *block));
        SharedHandle.ReleaseHandle(&shared);
        Assert.Equal((0, 1), (*(int*)&shared, *block));
    }
}

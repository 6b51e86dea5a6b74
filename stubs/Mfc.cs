// Stand-in for MFC: the window base and its message map, CArray's sizing, CArchive over one memory
// buffer, COleDateTime values and the exceptions the program throws.
using System;
using System.IO;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 84)]
struct CWnd
{
}

unsafe struct AFX_MSGMAP
{
    public AFX_MSGMAP_ENTRY* lpEntries;
}

// pfn is a delegate*<CSystemTray*, uint, int, int>; an entry with nMessage 0 ends the map.
unsafe struct AFX_MSGMAP_ENTRY
{
    public uint nMessage;
    public void* pfn;
}

// CArray<HICON, HICON> in its 32-bit layout.
[StructLayout(LayoutKind.Explicit, Size = 20)]
struct HandleArray
{
    [FieldOffset(4)] public int m_pData;
    [FieldOffset(8)] public int m_nSize;
    [FieldOffset(12)] public int m_nMaxSize;
    [FieldOffset(16)] public int m_nGrowBy;
}

// m_nMode bit 0 set means loading.
[StructLayout(LayoutKind.Explicit)]
unsafe struct CArchive
{
    [FieldOffset(0)] public byte* m_lpBufCur;
    [FieldOffset(8)] public byte* m_lpBufMax;
    [FieldOffset(24)] public int m_nMode;
}

struct COleDateTime
{
    public double m_dt;
    public int m_status;
}

struct COleDateTimeSpan
{
    public double m_span;
    public int m_status;
}

internal partial class Module1
{
    // How Windows delivers a message: the handler that the tray's message map names, or 0.
    internal static unsafe int WindowProc(CSystemTray* tray, uint message, uint wParam, int lParam)
    {
        for(AFX_MSGMAP_ENTRY* entry = GetMessageMap(tray)->lpEntries; entry->nMessage != 0; entry++)
            if(entry->nMessage == message)
                return ((delegate*<CSystemTray*, uint, int, int>)entry->pfn)(tray, wParam, lParam);
        return 0;
    }

    // CWnd::OnSettingChange; its default processing has nothing to do here.
    internal static unsafe void CallBaseWindowMessage(CWnd* wnd, uint uFlags, char* lpszSection)
    {
    }

    // CArray::SetSize.
    internal static unsafe void SetSize(HandleArray* array, int nNewSize, int nGrowBy)
    {
        if(nGrowBy != -1)
            array->m_nGrowBy = nGrowBy;
        if(nNewSize > array->m_nMaxSize)
        {
            int* data = (int*)malloc((uint)nNewSize * 4);
            Buffer.MemoryCopy((void*)array->m_pData, data, nNewSize * 4L, array->m_nSize * 4L);
            array->m_pData = (int)data;
            array->m_nMaxSize = nNewSize;
        }
        for(int i = array->m_nSize; i < nNewSize; i++)
            ((int*)array->m_pData)[i] = 0;
        array->m_nSize = nNewSize;
    }

    internal static unsafe void WriteArchiveBytes(CArchive* ar, void* lpBuf, uint nMax)
    {
        Buffer.MemoryCopy(lpBuf, ar->m_lpBufCur, ar->m_lpBufMax - ar->m_lpBufCur, nMax);
        ar->m_lpBufCur += nMax;
    }

    internal static unsafe uint ReadArchiveBytes(CArchive* ar, void* lpBuf, uint nMax)
    {
        uint count = Math.Min(nMax, (uint)(ar->m_lpBufMax - ar->m_lpBufCur));
        Buffer.MemoryCopy(ar->m_lpBufCur, lpBuf, count, count);
        ar->m_lpBufCur += count;
        return count;
    }

    internal static unsafe void WriteCount(CArchive* ar, uint count) => WriteArchiveBytes(ar, &count, 4);

    internal static unsafe uint ReadCount(CArchive* ar)
    {
        uint count;
        if(ReadArchiveBytes(ar, &count, 4) != 4)
            AfxThrowArchiveException(3, null);
        return count;
    }

    internal static void AfxThrowInvalidArgException() => throw new ArgumentException();

    internal static void AfxThrowMemoryException() => throw new OutOfMemoryException();

    // The cause (3 is endOfFile) is the exception's HResult.
    internal static unsafe void AfxThrowArchiveException(int cause, char* lpszArchiveName) =>
        throw new IOException("archive exception " + cause, cause);
}

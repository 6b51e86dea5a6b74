/*
 * Static helpers that work on native objects through raw pointers and fixed byte offsets. The tray
 * routines fill the notify-icon data at offset 84 of a CSystemTray and hand it to
 * Shell_NotifyIconW. OnTaskbarCreated and OnSettingChange share the ints at 1044 and 1052 to
 * decide whether the icon is added again. GetThisMessageMap builds, once, the table routing those
 * two messages to their handlers. The remaining helpers move a handle array through a CArchive,
 * map memcpy_s results to exceptions, and subtract two date values.
 */
using Microsoft.VisualC;
using ATL;

#pragma warning disable 1591, 169, 649

internal partial class Module1
{
    /// <summary>
    /// Returns 0 without touching the data when the int at offset 1056 is zero, otherwise
    /// Shell_NotifyIconW's result; the timeout is scaled by 1000, so uTimeout 5 is stored as 5000.
    /// </summary>
    internal static unsafe int ShowBalloonTip(CSystemTray* tray, char* szText, char* szTitle, uint dwIcon, uint uTimeout)
    {
        if((*(int*)((long)tray + 1056L) == 0))
            return 0;
        *(int*)((long)tray + 96L)/*m_nid.uFlags*/ = 16;
        wcsncpy((char*)((long)tray + 372L)/*m_nid.szInfo*/, szText, 256);
        if(szTitle != null)
            wcsncpy((char*)((long)tray + 888L)/*m_nid.szInfoTitle*/, szTitle, 64);
        else
            *(short*)((long)tray + 888L)/*m_nid.szInfoTitle*/ = 0;
        *(int*)((long)tray + 1016L)/*m_nid.dwInfoFlags*/ = (int)dwIcon;
        *(int*)((long)tray + 884L)/*m_nid.uTimeout*/ = (int)(uTimeout * 1000);
        // Right after this call szInfo is reset to empty, so a later call using m_nid carries no
        // balloon text unless it is filled again.
        int result = Shell_NotifyIconW(1U, (_NOTIFYICONDATAW*)((long)tray + 84L)/*m_nid*/);
        *(short*)((long)tray + 372L)/*m_nid.szInfo*/ = 0;
        return result;
    }

    internal static unsafe AFX_MSGMAP* GetMessageMap(CSystemTray* tray)
    {
        // The tray argument is ignored; every caller gets the same shared table.
        return GetThisMessageMap();
    }

    /// <summary>
    /// Null until the first GetThisMessageMap call builds the table; each call after that returns
    /// this same pointer.
    /// </summary>
    static unsafe AFX_MSGMAP* messageMap;

    // CSystemTray's message map, built once: "TaskbarCreated" and WM_SETTINGCHANGE, then the end.
    internal static unsafe AFX_MSGMAP* GetThisMessageMap()
    {
        if((messageMap == null))
        {
            // Three entries: two handlers and a terminator whose nMessage is 0.
            AFX_MSGMAP_ENTRY* entries = (AFX_MSGMAP_ENTRY*)malloc((uint)(3 * sizeof(AFX_MSGMAP_ENTRY)));
            fixed(char* name = "TaskbarCreated")
                entries[0].nMessage = RegisterWindowMessageW(name);
            entries[0].pfn = (delegate*<CSystemTray*, uint, int, int>)&OnTaskbarCreated;
            entries[1].nMessage = 0x1A;
            entries[1].pfn = (delegate*<CSystemTray*, uint, int, int>)&HandleSettingChange;
            entries[2].nMessage = 0;
            messageMap = (AFX_MSGMAP*)malloc((uint)sizeof(AFX_MSGMAP));
            messageMap->lpEntries = entries;
        }
        return messageMap;
    }

    /// <summary>
    /// Adapts the message-map signature to OnSettingChange by reinterpreting lParam as a pointer to
    /// the section string, and reports 0.
    /// </summary>
    static unsafe int HandleSettingChange(CSystemTray* tray, uint wParam, int lParam)
    {
        OnSettingChange(tray, wParam, (char*)lParam);
        return 0;
    }

    /// <summary>
    /// The int at 1052 is set to 1 first, so it stays 1 when the add is skipped because 1044 is
    /// nonzero.
    /// </summary>
    internal static unsafe int OnTaskbarCreated(CSystemTray* tray, uint wParam, int lParam)
    {
        *(int*)((long)tray + 1052L) = 1;
        // uFlags is first restored from the value at 1120, since ShowBalloonTip leaves it at 16;
        // both fields then take the outcome, 1 if Shell_NotifyIconW returned 0, else 0.
        if((*(int*)((long)tray + 1044L) == 0))
        {
            *(int*)((long)tray + 96L)/*m_nid.uFlags*/ = *(int*)((long)tray + 1120L);
            int failed = Shell_NotifyIconW(0U, (_NOTIFYICONDATAW*)((long)tray + 84L)/*m_nid*/) == 0 ? 1 : 0;
            *(int*)((long)tray + 1044L) = failed;
            *(int*)((long)tray + 1052L) = failed;
        }
        return 0;
    }

    internal static unsafe void OnSettingChange(CSystemTray* tray, uint uFlags, char* lpszSection)
    {
        // The base handler runs first whatever uFlags is; only uFlags 47 leads to the re-add
        // below.
        CallBaseWindowMessage((CWnd*)tray, uFlags, lpszSection);
        if(uFlags == 47)
        {
            int failed;
            int hidden = *(int*)((long)tray + 1044L);
            int pending = *(int*)((long)tray + 1052L);
            // The icon is re-added only while it is pending (1052) and not hidden (1044).
            if((pending != 0) && (hidden == 0))
            {
                *(int*)((long)tray + 96L)/*m_nid.uFlags*/ = *(int*)((long)tray + 1120L);
                // A failed call leaves both fields at 1, and the nonzero 1044 then stops further
                // retries here.
                failed = Shell_NotifyIconW(0U, (_NOTIFYICONDATAW*)((long)tray + 84L)/*m_nid*/) == 0 ? 1 : 0;
                *(int*)((long)tray + 1044L) = failed;
                *(int*)((long)tray + 1052L) = failed;
            }
        }
        return;
    }

    internal static unsafe void SerializeHandleArray(HandleArray* handles, CArchive* ar)
    {
        // Bit 0 set in the mode at offset 24 means loading (CArchive::load). When storing, the
        // count is written. When loading, the count is read and passed to SetSize first.
        if(((*(int*)((long)ar + 24L) & 1) == 0))
        {
            WriteCount(ar, (uint)*(int*)((long)handles + 8L));
        }
        else
        {
            uint count = ReadCount(ar);
            SetSize(handles, (int)count, -1);
        }
        // The pointer and count are read after SetSize runs, so they reflect its result.
        SerializeHandleElements(ar, (HICON__**)*(int*)((long)handles + 4L), *(int*)((long)handles + 8L));
        return;
    }

    internal static unsafe void SerializeHandleElements(CArchive* ar, HICON__** pElements, int nCount)
    {
        // A null buffer is accepted only together with a zero count.
        if((nCount != 0) && (pElements == null))
            AfxThrowInvalidArgException();
        uint readChunk, writeRemaining, readRemaining, writeChunk;
        HICON__** cursor;
        if(((*(int*)((long)ar + 24L) & 1) == 0))
        {
            writeRemaining = (uint)nCount;
            cursor = pElements;
            if((uint)nCount > 0)
            {
                do
                {
                    // Chunks are capped at 536870911 elements so chunk * 4 fits in 32 bits:
                    // 600000000 elements go as 536870911 (2147483644 bytes), then 63129089.
                    if(writeRemaining < 536870911)
                        writeChunk = writeRemaining;
                    else
                        writeChunk = 536870911;
                    WriteArchiveBytes(ar, cursor, writeChunk * 4);
                    writeRemaining = writeRemaining - writeChunk;
                    cursor = (HICON__**)((byte*)cursor + writeChunk * 4);
                }
                while(writeRemaining > 0);
            }
        }
        else
        {
            readRemaining = (uint)nCount;
            cursor = pElements;
            if((uint)nCount > 0)
            {
                do
                {
                    if(readRemaining < 536870911)
                        readChunk = readRemaining;
                    else
                        readChunk = 536870911;
                    uint byteCount = readChunk * 4;
                    // A short read throws an archive exception; earlier chunks stay in the buffer.
                    if((ReadArchiveBytes(ar, cursor, byteCount) != byteCount))
                    {
                        AfxThrowArchiveException(3, null);
                        break;
                    }
                    readRemaining = readRemaining - readChunk;
                    cursor = (HICON__**)((byte*)cursor + readChunk * 4);
                }
                while(readRemaining > 0);
            }
        }
        return;
    }

    internal static unsafe void SafeMemoryCopy(void* _S1, uint _S1max, void* _S2, uint _N)
    {
        // Results 0 and 80 both count as success, 12 raises a memory exception, and any other
        // value an invalid-argument exception.
        switch(memcpy_s(_S1, _S1max, _S2, _N))
        {
            case 0:
            case 80:
                break;
            case 12:
                AfxThrowMemoryException();
                break;
            default:
                AfxThrowInvalidArgException();
                break;
        }
        return;
    }

    /// <summary>
    /// Writes first minus date into span and returns span; span's old value is never read.
    /// </summary>
    internal static unsafe COleDateTimeSpan* SubtractDateTimes(COleDateTime* first, COleDateTimeSpan* span, COleDateTime* date)
    {
        double secondValue, secondCeiling, secondAdjusted, firstCeiling, firstAdjusted, result;
        double firstValue = *(double*)first;
        // Negative values are mirrored around their whole part so the fraction counts forward:
        // -1.25 has ceiling -1 and becomes -1 - (-0.25) = -0.75.
        if((firstValue >= 0d))
        {
            firstAdjusted = firstValue;
        }
        else
        {
            firstCeiling = ceil(firstValue);
            firstAdjusted = firstCeiling - (firstValue - firstCeiling);
        }
        secondValue = *(double*)date;
        if((secondValue >= 0d))
        {
            secondAdjusted = secondValue;
        }
        else
        {
            secondCeiling = ceil(secondValue);
            secondAdjusted = secondCeiling - (secondValue - secondCeiling);
        }
        result = firstAdjusted - secondAdjusted;
        *(double*)span = result;
        *(int*)((long)span + 8L)/*m_status*/ = 0;
        // Out-of-range results keep their value but get status 1; first 2.5 minus date -1.25 gives
        // 2.5 - (-0.75) = 3.25, status 0.
        if((result < -3615897.0) || (result > 3615897.0))
        {
            *(int*)((long)span + 8L)/*m_status*/ = 1;
        }
        return span;
    }
}

// Stand-in for the Windows API: the notification area, registered window messages and interlocked counts.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;

[StructLayout(LayoutKind.Sequential, Size = 4)]
struct HICON__
{
}

// The 32-bit layout; only the fields the notification area reads are named.
[StructLayout(LayoutKind.Explicit, Size = 956)]
unsafe struct _NOTIFYICONDATAW
{
    [FieldOffset(4)] public int hWnd;
    [FieldOffset(8)] public uint uID;
    [FieldOffset(12)] public uint uFlags;
    [FieldOffset(288)] public fixed char szInfo[256];
    [FieldOffset(800)] public uint uTimeout;
    [FieldOffset(804)] public fixed char szInfoTitle[64];
    [FieldOffset(932)] public uint dwInfoFlags;
}

internal partial class Module1
{
    static readonly HashSet<(int, uint)> trayIcons = new HashSet<(int, uint)>();
    static readonly Dictionary<string, uint> windowMessages = new Dictionary<string, uint>();

    internal static unsafe int Shell_NotifyIconW(uint dwMessage, _NOTIFYICONDATAW* lpData)
    {
        var icon = (lpData->hWnd, lpData->uID);
        // Unlike Windows, this shows nothing: it only records hWnd and uID pairs, accepting an add
        // (0) for a new pair and a modify (1) for a known one, and prints any balloon.
        bool done = dwMessage == 0 ? trayIcons.Add(icon) : dwMessage == 1 && trayIcons.Contains(icon);
        if(!done)
            return 0;
        if((lpData->uFlags & 16) != 0)
            Console.WriteLine("Balloon \"{0}\": {1} ({2} ms, flags {3})", new string(lpData->szInfoTitle),
                new string(lpData->szInfo), lpData->uTimeout, lpData->dwInfoFlags);
        return 1;
    }

    internal static unsafe uint RegisterWindowMessageW(char* lpString)
    {
        string name = new string(lpString);
        if(!windowMessages.TryGetValue(name, out uint message))
            windowMessages.Add(name, message = 0xC000 + (uint)windowMessages.Count);
        return message;
    }

    internal static unsafe int InterlockedIncrement(int lpAddend) => Interlocked.Increment(ref *(int*)lpAddend);
}

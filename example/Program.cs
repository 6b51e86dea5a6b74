/*
 * Fills a zeroed CSystemTray through raw byte offsets, then prints what WindowProc returns for the
 * registered TaskbarCreated message and what ShowBalloonTip returns for one balloon.
 */
using System;

unsafe class Program
{
    static void Main()
    {
        CSystemTray tray = default;
        byte* fields = (byte*)&tray;
        *(int*)(fields + 88) = 1; // m_nid.hWnd
        *(int*)(fields + 92) = 1; // m_nid.uID
        *(int*)(fields + 1056) = 1; // balloons show
        *(int*)(fields + 1120) = 7; // NIF_MESSAGE | NIF_ICON | NIF_TIP
        fixed(char* name = "TaskbarCreated", title = "Security", text = "The tray icon is back.")
        {
            Console.WriteLine("WindowProc: {0}", Module1.WindowProc(&tray, Module1.RegisterWindowMessageW(name), 0, 0));
            Console.WriteLine("ShowBalloonTip: {0}", Module1.ShowBalloonTip(&tray, text, title, 1, 10));
        }
    }
}

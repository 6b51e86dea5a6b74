using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

#pragma warning disable 1591, 169, 649

/// <summary>
/// Derives from CWnd (84 bytes); m_nid, its NOTIFYICONDATAW, starts at offset 84.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size=1124)]
[DebugInfoInPDB]
[MiscellaneousBits(64)]
[NativeCppClass]
struct CSystemTray
{
}

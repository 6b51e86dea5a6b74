/*
 * A four-byte handle wrapper whose copy and release pass straight through to
 * Module1.CopySharedHandle and Module1.ReleaseSharedHandle, with no logic of its own.
 */
namespace ATL {
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualC;
using ATL;

#pragma warning disable 1591, 169, 649

[StructLayout(LayoutKind.Sequential, Size=4)]
[DebugInfoInPDB]
[MiscellaneousBits(64)]
[NativeCppClass]
unsafe struct SharedHandle
{
    [SpecialName]
    public static void CopyFrom(SharedHandle* target, SharedHandle* source) => Module1.CopySharedHandle(target, source);

    [SpecialName]
    public static void ReleaseHandle(SharedHandle* handle) => Module1.ReleaseSharedHandle(handle);
}

}

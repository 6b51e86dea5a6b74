/*
 * Holds one 32-bit pointer to shared string data; AddReference shares it between two holders and
 * ReleaseReference hands it to ReleaseBstrData, both skipping a null pointer.
 */
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Microsoft.VisualC;
using ATL;

#pragma warning disable 1591, 169, 649

[StructLayout(LayoutKind.Sequential, Size=4)]
[DebugInfoInPDB]
[MiscellaneousBits(64)]
[NativeCppClass]
unsafe struct _bstr_t
{
    [SpecialName]
    public static void AddReference(_bstr_t* target, _bstr_t* source)
    {
        // The target takes the source pointer as is, and the int at data+8 is raised atomically.
        int data = *(int*)source;
        *(int*)target = data;
        if((data != 0))
            Module1.InterlockedIncrement(data + 8);
    }

    /// <summary>
    /// After ReleaseBstrData is called, the pointer is zeroed, so a second release does nothing.
    /// </summary>
    [SpecialName]
    public static void ReleaseReference(_bstr_t* target)
    {
        uint data = *(uint*)target;
        if((data != 0))
        {
            Module1.ReleaseBstrData(data);
            *(int*)target = 0;
        }
    }
}

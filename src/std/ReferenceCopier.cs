/*
 * CopyFromReference has an empty body, so calling it changes neither the target nor the source.
 */
namespace std {
using System.Runtime.CompilerServices;
using Microsoft.VisualC;

#pragma warning disable 1591, 169, 649

[DebugInfoInPDB]
[MiscellaneousBits(64)]
[NativeCppClass]
unsafe struct ReferenceCopier
{
    [SpecialName]
    public static void CopyFromReference(ReferenceCopier* target, ReferenceCopier* source) {}
}

}

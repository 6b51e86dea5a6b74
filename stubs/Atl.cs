// Stand-in for ATL and comutil: the reference counts of _bstr_t's data and of SharedHandle's shared block.
using System.Threading;
using ATL;

internal partial class Module1
{
    // _bstr_t's Data_t keeps its count at offset 8; the heap never reuses a block, so nothing is freed.
    internal static unsafe void ReleaseBstrData(uint data) => Interlocked.Decrement(ref *(int*)(data + 8));

    internal static unsafe void CopySharedHandle(SharedHandle* target, SharedHandle* source)
    {
        int block = *(int*)source;
        *(int*)target = block;
        if(block != 0)
            InterlockedIncrement(block);
    }

    internal static unsafe void ReleaseSharedHandle(SharedHandle* handle)
    {
        int block = *(int*)handle;
        *(int*)handle = 0;
        if(block != 0)
            Interlocked.Decrement(ref *(int*)block);
    }
}

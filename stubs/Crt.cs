// Stand-in for the C runtime: a heap below 2 GB, as the 32-bit program's 4-byte pointers need, and the
// string, memory and math calls the program makes.
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    [DllImport("libc")]
    static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

    const uint HeapSize = 16 << 20;
    static ulong heapNext, heapEnd;

    /// <summary>
    /// Unlike the C runtime's malloc, which returns null when memory runs out, this stub throws
    /// OutOfMemoryException, both when the first map fails and when the heap is used up.
    /// </summary>
    internal static unsafe void* malloc(uint size)
    {
        if(heapEnd == 0)
        {
            ulong start = (ulong)mmap((IntPtr)0x10000000, (UIntPtr)HeapSize, 3, 0x22, -1, IntPtr.Zero);
            // A failed map (-1) also lies too high.
            if(start > 0x80000000 - HeapSize)
                throw new OutOfMemoryException();
            heapNext = start;
            heapEnd = start + HeapSize;
        }
        if(heapEnd - heapNext < size)
            throw new OutOfMemoryException();
        void* block = (void*)heapNext;
        heapNext += (size + 7UL) & ~7UL;
        return block;
    }

    internal static unsafe char* wcsncpy(char* dest, char* source, uint count)
    {
        uint i = 0;
        for(; i < count && source[i] != 0; i++)
            dest[i] = source[i];
        for(; i < count; i++)
            dest[i] = '\0';
        return dest;
    }

    internal static unsafe int memcpy_s(void* _S1, uint _S1max, void* _S2, uint _N)
    {
        if(_N == 0)
            return 0;
        if(_S1 == null)
            return 22;
        if(_S2 == null || _S1max < _N)
        {
            for(uint i = 0; i < _S1max; i++)
                ((byte*)_S1)[i] = 0;
            return _S2 == null ? 22 : 34;
        }
        Buffer.MemoryCopy(_S2, _S1, _S1max, _N);
        return 0;
    }

    internal static double ceil(double x) => Math.Ceiling(x);
}

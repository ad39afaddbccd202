/*
 * IDispatch COM interface describing a memory region by name, start address, bus and length, all
 * read-only.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("FBE5199D-7409-4673-ABD4-62564A52E3BA")]
    public interface IMemory
    {
        String Name { get; }
        int Address { get; }
        Bus Bus { get; }
        int Length { get; }
    }
}

/*
 * IDispatch COM view of a memory block with an int bus, address and data, plus a by-reference data
 * setter.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("0D79460A-EA1C-4bba-9CBA-FC085E83C73B")]
    public interface IMemoryBlock
    {
        int Bus { get; set; }
        int Address { get; set; }
        int[] Data { get; set; }
        void SetData_VB(ref int[] data);
    }
}

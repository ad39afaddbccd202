/*
 * IDispatch COM view of an OTP page, with an int address, data as a byte array, and a by-reference
 * setter for that array.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("866E8238-DFBB-47fd-8B9E-48D8D4C83BFB")]
    public interface IOTPPage
    {
        int Address { get; set; }
        byte[] DataArray { get; set; }
        void SetDataArray_VB(ref byte[] data);
    }
}

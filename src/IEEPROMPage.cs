/*
 * IDispatch COM view of an EEPROM page, with an int address, byte data and a by-reference setter
 * for the data array.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("CBAA570E-1773-48ef-BE6C-9F379D377A63")]
    public interface IEEPROMPage
    {
        int Address { get; set; }
        byte[] Data { get; set; }
        void SetData_VB(ref byte[] data);

    }
}

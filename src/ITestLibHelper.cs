/*
 * IDispatch COM interface that gives clients the global preferences and data types, plus factory
 * methods for memory blocks, EEPROM pages and OTP pages.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("940BB042-4DB4-495f-856B-E08915571AC6")]
    public interface ITestLibHelper
    {
        GlobalPreferences GlobalPreferences { get; }
        IDataTypeCollection DataTypes { get; }
        MemoryBlock CreateMemoryBlock(uint bus, uint address, int[] data);
        EEPROMPage CreateEEPROMPage(uint address, byte[] data);
        OTPPage CreateOTPPage(uint address, byte[] data);
    }
}

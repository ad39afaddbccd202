/*
 * IDispatch COM interface of settable global flags for CRC, fastest SDA baud, I2C checking, kernel
 * fallback and NVM write verification, plus a one-byte I2C address.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("3427300E-D4A8-430c-A062-2FD5C36EA580")]
    public interface IGlobalPreferences
    {
        Boolean EnableCRC { get; set; }
        Boolean GotoFastestSDABaud { get; set; }
        Boolean EnableI2CChecking { get; set; }
        byte I2CAddress { get; set; }
        bool UseKernelIfUnknown { get; set; }
        bool VerifyNVMWrites { get; set; }
    }
}

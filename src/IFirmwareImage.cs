/*
 * IDispatch COM interface for a firmware image. Its header values can be set, while the EEPROM and
 * OTP page collections are read-only properties that can be edited but not replaced.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("7D5800FC-92C4-4799-B07A-E8DD4575B003")]
    public interface IFirmwareImage
    {
        int Version { get; set; }
        int Platform {get;set;}
        byte ICCode { get; set; }
        int EESize { get; set; }
        int EEPageSize { get; set; }
        int BootloaderVersion { get; set; }
        EEPROMPageCollection EEPROMPages { get; }
        OTPPageCollection OTPPages { get; }
    }
}

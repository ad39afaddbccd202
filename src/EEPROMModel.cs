/*
 * COM-visible enumeration of EEPROM models, with Unspecified at zero and the rest numbered in
 * declared order.
 */
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true)]
    public enum EEPROMModel
    {
        Unspecified,
        GENERIC_SPI_64,
        GENERIC_SPI_256,
        GENERIC_SPI_512,
        GENERIC_SPI_1M,
        MC24XX1025,
        AT24C1024,
    }
}

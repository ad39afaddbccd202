/*
 * Holds firmware image header values plus its EEPROM and OTP page collections for COM clients.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.None), Guid("36F952E7-AC32-46c0-89F8-A3FD335A1212")]
    public class FirmwareImage : IFirmwareImage
    {
        public int Version { get; set; }
        public int Platform { get; set; }
        public byte ICCode { get; set; }
        public int EESize { get; set; }
        public int EEPageSize { get; set; }
        public int BootloaderVersion { get; set; }
        public EEPROMPageCollection EEPROMPages { get; internal set; }
        public OTPPageCollection OTPPages { get; internal set; }
        
        /// <summary>
        /// Only internal code can create an image. Each int header starts at -1, while ICCode
        /// starts at zero because a byte cannot hold -1. Both page collections start empty rather
        /// than null.
        /// </summary>
        internal FirmwareImage()
        {
            this.Version = -1;
            this.Platform = -1;
            this.ICCode = 0;
            this.EESize = -1;
            this.EEPageSize = -1;
            this.BootloaderVersion = -1;
            this.EEPROMPages = new EEPROMPageCollection();
            this.OTPPages = new OTPPageCollection();
        }
    }
}

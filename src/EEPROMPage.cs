/*
 * Holds one EEPROM page as a start address and a byte array, exposed to COM through IEEPROMPage.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.None), Guid("CC431EED-AF0C-4d29-A898-CD0F4E419828")]
    public class EEPROMPage : IEEPROMPage
    {
        public uint Address { get; set; }
        /// <summary>
        /// COM sees the address as int, so in the default unchecked context values above
        /// Int32.MaxValue read back negative, and negative writes wrap to large uints.
        /// </summary>
        int IEEPROMPage.Address
        {
            get { return (int)Address; }
            set { Address = (uint)value; }
        }
        public byte[] Data { get; set; }
        void IEEPROMPage.SetData_VB(ref byte[] data) { Data = data; }

        public EEPROMPage(uint address, byte[] data)
        {
            this.Address = address;
            this.Data = data;
        }
    }
}

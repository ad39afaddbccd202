/*
 * Holds one OTP page as an address and a 64-bit value that can also be read and written as an
 * 8-byte array.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.None), Guid("34300CD6-6F5C-475e-8989-CF310AC3CCD9")]
    public class OTPPage : IOTPPage
    {
        public uint Address { get; set; }
        int IOTPPage.Address
        {
            get { return (int)Address; }
            set { Address = (uint)value; }
        }
        public ulong Data { get; set; }
        private void SetDataArray(byte[] data)
        {
            // Pack the 8 bytes in data into the ulong Data member
            ulong newData = 0;
            // Each data[k] is shifted left by k*8, so byte 0 is the lowest: {0x01, 0x02, 0, 0, 0,
            // 0, 0, 0} packs to 0x0201. Only the first 8 bytes are read, so a shorter array throws
            // IndexOutOfRangeException and extra bytes are ignored.
            for (int i = 0; i < 8; i++)
                newData |= ((ulong)data[7 - i]) << ((7 - i) * 8);
            this.Data = newData;
        }
        public byte[] DataArray
        {
            get
            {
                // Unpack the ulong Data member into an 8-byte array
                byte[] data = new byte[8];
                // This is the inverse of the packing, so byte k receives bits k*8 to k*8+7 and the
                // lowest byte comes first.
                for (int i = 0; i < 8; i++)
                    data[7 - i] = (byte)((Data >> ((7 - i) * 8)) & 0xFF);
                return data;
            }
            set { SetDataArray(value); }
        }
        void IOTPPage.SetDataArray_VB(ref byte[] data) { SetDataArray(data); }

        public OTPPage(uint address, ulong data)
        {
            this.Address = address;
            this.Data = data;
        }
    }
}

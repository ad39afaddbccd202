/*
 * Gives COM clients a creatable entry point that forwards preferences and data types from the
 * TestLib type and builds blocks and pages from COM-friendly arrays.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.None), Guid("DAB31DB5-7A64-44e8-B3EE-CE25D9226863")]
    public class TestLibHelper : ITestLibHelper
    {
        public GlobalPreferences GlobalPreferences { get { return TestLib.GlobalPreferences; } }
        public IDataTypeCollection DataTypes { get { return TestLib.DataTypes; } }


        public MemoryBlock CreateMemoryBlock(uint bus, uint address, int[] data)
        {
            // The block is created with null data and then filled by SetData, which converts each
            // int to uint, so -1 becomes 0xFFFFFFFF.
            MemoryBlock block = new MemoryBlock(bus, address, null);
            block.SetData(data);
            return block;
        }
        public EEPROMPage CreateEEPROMPage(uint address, byte[] data) { return new EEPROMPage(address, data); }
        public OTPPage CreateOTPPage(uint address, byte[] data)
        {
            // The page starts at zero, then the DataArray setter packs the first 8 bytes with
            // data[0] as the low byte. Fewer than 8 bytes throws.
            OTPPage result = new OTPPage(address, 0);
            result.DataArray = data;
            return result;
        }
    }
}

/*
 * Holds a block of 32-bit words at a bus and an address. The words are stored as uint but exposed
 * to COM through IMemoryBlock as int. Every conversion between the two views copies the array, so
 * an int[] read through COM is a snapshot, and changing it does not alter Data. Internal
 * constructors can also attach Location objects and a source block with an index, while the public
 * constructor leaves these null and zero.
 */
using System;
using System.Runtime.InteropServices;

namespace ZalteVan.COMMIFNet.TestLibrary
{
    [ComVisibleAttribute(true), ClassInterface(ClassInterfaceType.None), Guid("BEBB7E9C-A5DC-4a24-8CD1-2D5B574B9501")]
    public class MemoryBlock : IMemoryBlock
    {
        public uint Bus { get; set; }
        /// <summary>
        /// In the default unchecked context the casts wrap: bus 0xFFFFFFFF reads back through COM
        /// as -1, and writing -1 stores 0xFFFFFFFF.
        /// </summary>
        int IMemoryBlock.Bus
        {
            get { return (int)Bus; }
            set { Bus = (uint)value; }
        }

        public uint Address { get; set; }
        int IMemoryBlock.Address
        {
            get { return (int)Address; }
            set { Address = (uint)value; }
        }
        
        public uint[] Data { get; set; }
        /// <summary>
        /// Builds a fresh uint array by casting each element, so -2 becomes 0xFFFFFFFE. A null
        /// argument throws at data.Length.
        /// </summary>
        internal void SetData(int[] data)
        {
            uint[] newData = new uint[data.Length];
            for (int i = 0; i < data.Length; i++)
                newData[i] = (uint)data[i];
            Data = newData;
        }
        int[] IMemoryBlock.Data
        {
            get
            {
                // Copies rather than casts the array, so a COM client's edits to the returned
                // array are lost unless written back through the setter.
                int[] result = new int[Data.Length];
                for (int i = 0; i < Data.Length; i++)
                    result[i] = (int)Data[i];
                return result;
            }
            set { SetData(value); }
        }
        void IMemoryBlock.SetData_VB(ref int[] data) { SetData(data); }


        internal Location[] Locations { get; set; }

        internal MemoryBlock SourceMemoryBlock { get; set; }
        internal uint SourceIndex { get; set; }

        public MemoryBlock(uint bus, uint address, uint[] data)
        {
            this.Bus = bus;
            this.Address = address;
            this.Data = data;
            this.Locations = null;
            this.SourceMemoryBlock = null;
            this.SourceIndex = 0;
        }

        /// <summary>
        /// Used by internal code to tie the block to the Location objects it covers, with no source
        /// block.
        /// </summary>
        internal MemoryBlock(uint bus, uint address, uint[] data, Location[] locs)
        {
            this.Bus = bus;
            this.Address = address;
            this.Data = data;
            this.Locations = locs;
            this.SourceMemoryBlock = null;
            this.SourceIndex = 0;
        }
        /// <summary>
        /// The sourceBlock and sourceIndex arguments record another block and an index within it.
        /// </summary>
        internal MemoryBlock(uint bus, uint address, uint[] data, Location[] locs, MemoryBlock sourceBlock,uint sourceIndex)
        {
            this.Bus = bus;
            this.Address = address;
            this.Data = data;
            this.Locations = locs;
            this.SourceMemoryBlock = sourceBlock;
            this.SourceIndex = sourceIndex;
        }
    }
}

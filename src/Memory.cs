/*
 * Describes a memory block of a location set by its name, start address, bus and length, which
 * DSPPlatform.Load fills from the XML. Only Tag can be set from outside the assembly.
 */
using System;

namespace ZalteVan.COMMIFNet.TestLibrary {
	//---------------------
	[System.Runtime.InteropServices.Guid("01C8AF53-BC09-4cbd-92D8-55B4F6A09FCC")]
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public class Memory : IMemory {
		public string Name { get; internal set; }
		public uint Address { get; internal set; }
		int IMemory.Address { get { return (int)Address; } }
		public Bus Bus { get; internal set; }
		public int Length { get; internal set; }
		public object Tag { get; set; }
		internal Memory() {
			Tag = null;
		}
    }
}

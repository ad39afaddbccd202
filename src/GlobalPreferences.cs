/*
 * Holds user-settable options as plain properties with no behavior of their own. The constructor
 * sets every flag to false and I2CAddress to 0x2A, and a new instance keeps these defaults until a
 * caller changes them.
 */
using System;

namespace ZalteVan.COMMIFNet.TestLibrary {

	//--
	[System.Runtime.InteropServices.Guid("E8C0E8FD-EDCF-445b-9F87-8902D26A50BB")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class GlobalPreferences : IGlobalPreferences {
		public bool EnableCRC { get; set; }
		public bool GotoFastestSDABaud { get; set; }
		public bool EnableI2CChecking { get; set; }
		public byte I2CAddress { get; set; }
		public bool UseKernelIfUnknown { get; set; }
		public bool VerifyNVMWrites { get; set; }

		public GlobalPreferences() {
			EnableCRC = false;
			GotoFastestSDABaud = false;
			EnableI2CChecking = false;
			I2CAddress = 0x2A;
			UseKernelIfUnknown = false;
			VerifyNVMWrites = false;
		}
	}
}

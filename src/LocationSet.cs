using System;

namespace ZalteVan.COMMIFNet.TestLibrary {
	//---------------------
	[System.Runtime.InteropServices.Guid("6A0F2C4E-3B1D-4E7A-9C55-2D8B1F6E0A93")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class LocationSet : ILocationSet {
		public string Name { get; internal set; }
		/// <summary>
		/// Keyed by the full "set.label" Name, so the loaders' duplicate checks see the names they
		/// build.
		/// </summary>
		public LocationCollection Locations { get; internal set; }
		ILocationCollection ILocationSet.Locations { get { return Locations; } }
		/// <summary>
		/// The memory block of a memory set; null for a register file or labels.
		/// </summary>
		public Memory Memory { get; internal set; }

		internal LocationSet(string name) {
			Name = name;
			Locations = new LocationCollection(false);
			Memory = null;
		}
	}
}

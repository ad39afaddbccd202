/*
 * Defines Location, a named register value placed on a bus at an address, plus the argument types
 * for its two change events. The Value and Selected setters raise ValueChanged or SelectedChanged
 * only when the new value differs, so writing the current value again notifies no one. A
 * Location's Fields read and write their bits through its Value.
 */
using System;

namespace ZalteVan.COMMIFNet.TestLibrary {

	public class ValueChangedEventArgs : EventArgs {
		private Location loc;
		private uint newValue;
		public Location Location { get { return this.loc; } }
		public uint NewValue { get { return this.newValue; } }

		/// <summary>
		/// The arguments carry the value as it was when the event was raised.
		/// </summary>
		internal ValueChangedEventArgs (Location loc, uint newValue) {
            this.loc = loc;
            this.newValue = newValue;
        }
	}

	//---------------------
	public class SelectedChangedEventArgs : EventArgs {
		private Location loc;
		public Location Location { get { return this.loc; } }

		internal SelectedChangedEventArgs (Location loc) {
            this.loc = loc;
        }
	}

	//---------------------
	[System.Runtime.InteropServices.Guid("4EC76B74-D278-47f4-B5B2-F99C97642174")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.ComVisible(true)]
	public class Location : TestLibValueType, ILocation {
		public string Name { get; internal set; }
		public string ShortName {
			get {
				// Drops the text up to and including the first '.', so "regs.GAIN" gives "GAIN". A
				// name without a dot is returned whole.
				int i = this.Name.IndexOf(".");
				if (i >= 0) return Name.Substring(i + 1);
				return Name;
			}
		}
		public string Description { get; internal set; }
		public uint Address { get; internal set; }
		int ILocation.Address { get { return (int) Address; } }
		public Bus Bus { get; internal set; }
		public AccessMode AccessMode { get; internal set; }
		private uint currentValue = 0;
		public override uint Value {
			get { return currentValue; }
			set {
				if (value != currentValue) {
					currentValue = value;
					OnValueChanged();
				}
			}
		}
		int ILocation.Value { get { return (int) Value; } set { Value = (uint) value; } }
		int ILocation.DefaultValue { get { return (int) DefaultValue; } }
		public event EventHandler<ValueChangedEventArgs> ValueChanged;
		private void OnValueChanged() {
			// The handler is copied to a local before the null check, so a subscriber removed
			// between the check and the call cannot cause a call on null.
			EventHandler<ValueChangedEventArgs> handler = this.ValueChanged;
			if (handler != null)
				handler(this, new ValueChangedEventArgs(this, this.Value));
		}
		private bool selected = false;
		public bool Selected {
			get { return selected; }
			set {
				if (value != selected) {
					selected = value;
					OnSelectedChanged();
				}
			}
		}
		public event SelectedChangedEventHandler SelectedChanged;
		private void OnSelectedChanged() {
			SelectedChangedEventHandler handler = this.SelectedChanged;
			if (handler != null)
				handler(this, new SelectedChangedEventArgs(this));
		}
		/// <summary>
		/// Tag is a free slot for callers and starts as null.
		/// </summary>
		public object Tag { get; set; }
		IFieldCollection ILocation.Fields { get { return this.Fields; } }

		internal Location() {
			this.Tag = null;
		}
	}
}

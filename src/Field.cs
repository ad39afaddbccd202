/*
 * Defines Field, a named range of bits whose storage lives in an owner: a command's preamble, a
 * command's data vector, or a Location's value. Each subclass reads its bits out of that owner and
 * writes them back by read-modify-write. The fields of one owner therefore share a single stored
 * value and hold no copy of their own.
 */
using System;


namespace ZalteVan.COMMIFNet.TestLibrary {
	//---------------------
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("83D0C0D8-4A6D-4273-82F5-9177443212BF")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
	public abstract class Field : TestLibValueType, IField {
		public string Name { get; internal set; }
		public string Description { get; internal set; }
		public AccessMode AccessMode { get; internal set; }

		internal Field() { }

		/// <summary>
		/// The casts reinterpret the bits, so a negative int from COM becomes a large uint.
		/// </summary>
		int IField.Value { get { return (int)Value; } set { Value = (uint)value; } }
		int IField.DefaultValue { get { return (int)DefaultValue; } }
	}

	//--------------------------
	internal class CommandPreambleField : Field {
		private Command command;
		internal CommandPreambleField (Command command) {
            this.command = command;
        }
		public override uint Value {
			get {
				// The mask comes from TestLib.Powers at the field width (ToBit - FromBit + 1). The
				// owner's value is shifted right by FromBit and then masked.
				uint mask = (uint)(TestLib.Powers[this.ToBit - this.FromBit + 1] - 1);
                return (this.command.Preamble >> FromBit) & mask;
			}
			set {
				uint mask = (uint)(TestLib.Powers[ToBit - FromBit + 1] - 1);
				uint i = command.Preamble;
				// Clears the field's bits and then ORs in the value cut to the field width. Bits
				// outside the field stay unchanged, and high bits of value beyond the width are
				// dropped.
				i &= ~(mask << FromBit);
				i |= ((value & mask) << FromBit);
				command.Preamble = (uint)i;
			}
		}
	}

	//------------
	internal class CommandDataField : Field {
		private Command command;
		internal CommandDataField(Command command) {
		    this.command = command;
		}
		public override uint Value {
		    get {
		        // Bit handling is delegated to the command's DataVector over the inclusive range
		        // FromBit..ToBit.
		        return command.DataVector.Range(FromBit, ToBit).GetValue();
		    }
		    set {
		        command.DataVector.Range(FromBit, ToBit).SetValue((long)value);
		    }
		}
	}
    //------------
	internal class LocationField : Field {
		private Location loc;
		internal LocationField(Location loc) {
            this.loc = loc;
        }
		public override uint Value {
			get {
				uint mask = (uint)(TestLib.Powers[this.ToBit - this.FromBit + 1] - 1);
				return (this.loc.Value >> FromBit) & mask;
			}
			set {
				uint mask = (uint)(TestLib.Powers[this.ToBit - this.FromBit + 1] - 1);
                uint i = this.loc.Value;
				i &= ~(mask << FromBit);
				i |= ((value & mask) << FromBit);
				// Writing through Location.Value raises that location's ValueChanged only when the
				// combined value actually changes.
				loc.Value = (uint)i;
			}
		}
	}
    //--------------------------
    //--------------------------

}

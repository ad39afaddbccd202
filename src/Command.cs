/*
 * Holds one device command: its preamble masks, its bit-placed preamble and data fields, and its
 * raw data bits, which it exchanges with the device. LoadCommand builds an instance from an XML
 * definition. It parses the masks, maps the mode and lays out the fields through
 * LoadCommandFields, which places them end to end and rejects overlaps, gaps and totals outside
 * the allowed range. The data length is then fixed by the highest data field bit, or left variable
 * when no data fields are given. Read and Write combine Preamble with the read or write mask, pick
 * the hardware or firmware call from one preamble bit, and send the data through the owning
 * library's protocol adapter, which InitDevice must have set up. Data and Data20 expose one bit
 * vector in bytes or in 20-bit units, and the explicit ICommand members give COM callers
 * signed-int views.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ZalteVan.COMMIFNet.TestLibrary.XML;

namespace ZalteVan.COMMIFNet.TestLibrary
{
	/// <summary>
	/// With ClassInterfaceType.None, COM callers see this class only through ICommand, so its
	/// explicit members are the COM surface.
	/// </summary>
	[Guid("63B65AEA-175B-48ca-8477-D543AFCA6DD1")]
	[ClassInterface(ClassInterfaceType.None)]
	[ComVisible(true)]
	public class Command : ICommand
	{
		/// <summary>
		/// The underlying values are the ordinals 0 to 3, not the lengths in the names; LENGTH_0
		/// casts to 0 and is passed as the minimum data bit count in LoadCommand.
		/// </summary>
		private enum PreambleLength
		{
			LENGTH_0,
			LENGTH_256,
			LENGTH_512,
			LENGTH_2048
		}

		#region Properties

		// These properties are copied from the XML definitions to provide a
		// more convenient access

		public string Name { get; set; }

		public string Description { get; set; }

		public CommandMode CommandMode { get; set; }

		/// <summary>
		/// Each uint value also has an explicit ICommand view that casts to int, so a mask with the
		/// top bit set reads as negative there with the same bits.
		/// </summary>
		public uint Mask { get; internal set; }
        int ICommand.Mask { get { return (int)Mask; } }

		public uint ReadMask { get; internal set; }
        int ICommand.ReadMask { get { return (int)ReadMask; } }

		public uint WriteMask { get; internal set; }
        int ICommand.WriteMask { get { return (int)WriteMask; } }

		public uint Format { get; internal set; }
        int ICommand.Format { get { return (int)Format; } }

		/// <summary>
		/// Rounds LengthInBits up to whole bytes: 20 bits gives 20/8 = 2 with remainder 4, so 3.
		/// The setter stores value*8 bits and, like the other length setters, throws unless
		/// VariableLength is true.
		/// </summary>
		public int Length
		{
			get
			{
				int byteLength = LengthInBits / 8;
				if ((LengthInBits % 8) != 0)
				{
					byteLength++;
				}

				return byteLength;
			}

			set
			{
				if (!VariableLength)
				{
					throw new InvalidOperationException(
						"Length field cannot be set if length is not variable.");
				}

				LengthInBits = value * 8;
			}
		}

		/// <summary>
		/// Same rounding in 20-bit units: 40 bits gives 2, 41 bits gives 3.
		/// </summary>
		public int Length20
		{
			get
			{
				int length20 = LengthInBits / 20;
				if ((LengthInBits % 20) != 0)
				{
					length20++;
				}

				return length20;
			}

			set
			{
				if (!VariableLength)
				{
					throw new InvalidOperationException(
						"Length field cannot be set if length is not variable.");
				}

				LengthInBits = value * 20;
			}
		}

		public int LengthInBits
		{
			get
			{
				// Variable-length commands keep their own bit count; fixed ones report
				// DataFieldLength, which LoadCommand sets to one past the highest data field bit.
				return VariableLength ? variableLengthInBits : DataFieldLength;
			}

			set
			{
				if (!VariableLength)
				{
					throw new InvalidOperationException(
						"Length field cannot be set if length is not variable.");
				}

				variableLengthInBits = value;
			}
		}

		public int DataFieldLength { get; internal set; }

		/// <summary>
		/// Read only while VariableLength is true; each of the three length setters writes it.
		/// </summary>
		private int variableLengthInBits;

		public bool VariableLength { get; internal set; }

		public FieldCollection PreambleFields { get; internal set; }
		IFieldCollection ICommand.PreambleFields { get { return PreambleFields; } }

		public FieldCollection DataFields { get; internal set; }
		IFieldCollection ICommand.DataFields { get { return DataFields; } }

		public uint Preamble
		{
			get { return currentPreamble; }
			set { currentPreamble = value; }
		}

	    int ICommand.Preamble
	    {
	        get { return (int) Preamble; }
	        set { Preamble = (uint) value; }
	    }

		private uint currentPreamble;
        /// <summary>
        /// Created by the public constructor or by LoadCommand; Data, Data20, Reset, Read and Write
        /// all go through it.
        /// </summary>
        internal BitVector DataVector { get; set; }

		public byte[] Data
		{
	        // Reading converts the vector with ToArray and assigning passes the array to CopyFrom,
	        // so Read updates the vector through this setter.
	        get { return DataVector.ToArray(); }
			set { DataVector.CopyFrom(value); }
		}

        void ICommand.SetData_VB(ref byte[] data)
        {
            Data = data;
        }

		public uint[] Data20
		{
            get { return DataVector.ToArray20(); }
            set { DataVector.CopyFrom20(value);}
		}

        /// <summary>
        /// Casts each int to uint, keeping its bits, then stores through Data20; shared by the
        /// ICommand setter and SetData20_VB.
        /// </summary>
        void SetData20(int[] data)
        {
            uint[] data2 = new uint[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                data2[i] = (uint)data[i];
            }
            Data20 = data2;
        }

	    int[] ICommand.Data20
	    {
	        get
	        {
	            // Reverse of SetData20: each unit read through Data20 is cast back to int.
	            int[] data2 = new int[Data20.Length];
                for (int i = 0; i < Data20.Length; i++)
                {
                    data2[i] = (int)Data20[i];
                }
                return data2;
	        }
	        set
	        {
                SetData20(value);
	        }
	    }

	    void ICommand.SetData20_VB(ref int[] data)
	    {
	        SetData20(data);
	    }

		public Command(string name, CommandMode mode, int length)
		{
			Name = name;
			CommandMode = mode;
			// A command made in code is variable length, with no preamble or data fields.
			VariableLength = true;
			Length = length;
			// The vector holds length*8 bits, so the default of 259 bytes gives 2072 bits.
			DataVector = new BitVector(length * 8);
			PreambleFields = new FieldCollection();
			DataFields = new FieldCollection();
		}

		/// <summary>
		/// The default of 259 bytes matches the data vector size LoadCommand gives a
		/// variable-length command.
		/// </summary>
		public Command(string name, CommandMode mode)
			: this(name, mode, 259)
		{
		}

		internal Command()
		{
		}

		#endregion Properties

		#region Members

		/// <summary>
		/// Returns to the state LoadCommand leaves: preamble zero, all data bits cleared, and every
		/// preamble and data field set to its DefaultValue.
		/// </summary>
		public void Reset()
		{
			Preamble = 0;
			DataVector.Clear();

			foreach (Field preambleField in PreambleFields)
			{
				preambleField.Value = preambleField.DefaultValue;
			}

			foreach (Field dataField in DataFields)
			{
				dataField.Value = dataField.DefaultValue;
			}
		}

		public void Read()
		{
			// Fails early when the library has no adapter; unlike Write, Read does not check
			// CommandMode.
			if (lib.CommAdapter.ProtocolAdapter == null)
			{
				throw new InvalidOperationException("The device must be initialized by "
					+ "calling InitDevice before further communication.");
			}

			// Determine the preamble used to read the command

			// Default to the mask provided in the configuration file

			uint commandReadPreamble = (ReadMask > 0) ? ReadMask : Mask;
			// A ReadMask of 0, including one missing from the XML, falls back to Mask. With
			// Preamble 0, ReadMask 0 and Mask 0x00030005, bit 0x00010000 is set, so the firmware
			// read is used, and clearing 0x00060000 sends 0x00010005.
			uint currentPreamble = Preamble | commandReadPreamble;

		    bool isHardwareCommand = (currentPreamble & 0x00010000) == 0;

			// Channel mask is absent from the preamble for current mode commands
			currentPreamble &= ~0x00060000u;

			// Read the command

			if (isHardwareCommand)
			{
                // LengthInBits tells the adapter how many bits to read, and the returned array
                // replaces the data through the Data setter.
                Data = lib.CommAdapter.ProtocolAdapter.ReadHardwareCommand((int)currentPreamble, LengthInBits);
			}
			else
			{
				Data = lib.CommAdapter.ProtocolAdapter.ReadFirmwareCommand((int)currentPreamble, LengthInBits);
			}
		}

    	public void Write()
		{
			Write(false);
		}

		/// <summary>
		/// Only WriteOnly, ReadWrite and Run commands pass the mode check, so ReadOnly and Other
		/// commands throw before anything is sent.
		/// </summary>
		public void Write(bool reInitSDAAfterWrite)
		{
			if (CommandMode != CommandMode.WriteOnly &&
				CommandMode != CommandMode.ReadWrite &&
				CommandMode != CommandMode.Run)
			{
				throw new InvalidOperationException(
					"Write() cannot be called for the specified command.");
			}

			if (lib.CommAdapter.ProtocolAdapter == null)
			{
				throw new InvalidOperationException("The device must be initialized by "
					+ "calling InitDevice before further communication.");
			}

			// Reinit SDA after this
			if (lib.CurrentDSPPlatform.SDAAffectingCommands.Contains(Name))
			{
				// A command whose name is listed in the platform's SDAAffectingCommands forces the
				// re-init even when the caller passed false.
				reInitSDAAfterWrite = true;
			}

			// Default to the mask provided in the configuration file
			uint commandWritePreamble = (WriteMask > 0) ? WriteMask : Mask;

			// Unlike Read, the channel bits are cleared before the hardware test; the cleared bits
			// exclude 0x00010000, so the path chosen is the same either way.
			uint currentPreamble = Preamble;
			currentPreamble |= commandWritePreamble;

			// Channel mask is absent from the preamble for current mode commands
			currentPreamble &= ~0x00060000u;

			// Write the command
		    bool isHardwareCommand = (currentPreamble & 0x00010000) == 0;

			if (isHardwareCommand)
			{
				lib.CommAdapter.ProtocolAdapter.WriteHardwareCommand((int)currentPreamble, Data, LengthInBits);
			}
			else
			{
				lib.CommAdapter.ProtocolAdapter.WriteFirmwareCommand((int)currentPreamble, Data, LengthInBits, false);
			}

			// for SPI, re-initialize the SDA after writing the command when requested
			if (lib.Protocol == CommProtocol.SPI)
			{
				// On other protocols the flag has no effect, even when forced.
				if (reInitSDAAfterWrite)
				{
					lib.CommAdapter.TimingSDA();
				}
			}
		}

		/// <summary>
		/// Set by LoadCommand; supplies the adapter, platform and protocol used by Read and Write.
		/// </summary>
		internal TestLib lib;

	    internal ZalteVan.COMMIFNet.TestLibrary.XML.Command XmlCmd { get; set; }

        /// <summary>
        /// Rebuilds a new command from the same XML definition with a null scope, so this
        /// instance's Preamble, data and field values are not carried over and the copy starts at
        /// defaults.
        /// </summary>
        public Command Copy()
        {
            return LoadCommand(lib, null, XmlCmd);
        }

		internal static Command LoadCommand(TestLib lib, string scope, ZalteVan.COMMIFNet.TestLibrary.XML.Command xmlCmd)
		{
			Command cmd = new Command();
			cmd.lib = lib;
            cmd.XmlCmd = xmlCmd;

			cmd.Name = xmlCmd.Id;
			cmd.Description = xmlCmd.Description;

			// Append cmdName to current scope for future error messages
			if (scope != null)
			{
				// For a command named Foo and a caller scope of "block 'B'", the result is
				// "command 'Foo', block 'B'".
				scope = "command '" + cmd.Name + "', " + scope;
			}
			else
			{
				scope = "command '" + cmd.Name + "'";
			}

			// Each XML mode maps to the CommandMode of the same name; any other value is a
			// configuration error naming the scope.
			switch (xmlCmd.Type)
			{
				case XML.CommandMode.ReadOnly:
					cmd.CommandMode = CommandMode.ReadOnly;
					break;
				case XML.CommandMode.ReadWrite:
					cmd.CommandMode = CommandMode.ReadWrite;
					break;
				case XML.CommandMode.Run:
					cmd.CommandMode = CommandMode.Run;
					break;
				case XML.CommandMode.WriteOnly:
					cmd.CommandMode = CommandMode.WriteOnly;
					break;
				case XML.CommandMode.Other:
					cmd.CommandMode = CommandMode.Other;
					break;
				default:
					throw new ConfigFileError("Invalid Type '" +
						xmlCmd.Type + "' specified in " + scope);
			}

			try
			{
				if (xmlCmd.Mask!=null)
				{
                    // A 0x prefix in any case selects base 16, which Convert.ToUInt32 accepts
                    // together with the prefix; other text is read as decimal. A missing mask
                    // becomes 0, and any parse or overflow failure is rethrown as ConfigFileError,
                    // as for ReadMask and WriteMask below.
                    if (xmlCmd.Mask.ToLowerInvariant().StartsWith("0x"))
					{
						cmd.Mask = Convert.ToUInt32(xmlCmd.Mask, 16);
					}
					else
					{
						cmd.Mask = Convert.ToUInt32(xmlCmd.Mask);
					}
				}
				else
				{
					cmd.Mask = 0;
				}

			}
			catch
			{
				throw new ConfigFileError("Invalid Mask '" + xmlCmd.Mask +
					"' specified in " + scope);
			}

			try
			{
				if (xmlCmd.ReadMask!=null)
				{
                    if (xmlCmd.ReadMask.ToLowerInvariant().StartsWith("0x"))
					{
						cmd.ReadMask = Convert.ToUInt32(xmlCmd.ReadMask, 16);
					}
					else
					{
						cmd.ReadMask = Convert.ToUInt32(xmlCmd.ReadMask);
					}
				}
				else
				{
					cmd.ReadMask = 0;
				}

			}
			catch
			{
				throw new ConfigFileError("Invalid ReadMask '" + xmlCmd.ReadMask +
					"' specified in " + scope);
			}

			try
			{
				if (xmlCmd.WriteMask!=null)
				{
                    if (xmlCmd.WriteMask.ToLowerInvariant().StartsWith("0x"))
					{
						cmd.WriteMask = Convert.ToUInt32(xmlCmd.WriteMask, 16);
					}
					else
					{
						cmd.WriteMask = Convert.ToUInt32(xmlCmd.WriteMask);
					}
				}
				else
				{
					cmd.WriteMask = 0;
				}

			}
			catch
			{
				throw new ConfigFileError("Invalid WriteMask '" + xmlCmd.WriteMask +
					"' specified in " + scope);
			}

			try
			{
				// PSOL maps to 1 and every other format to 0.
				if (xmlCmd.Format == XML.CommandFormat.PSOL)
				{
					cmd.Format = 1;
				}
				else
				{
					cmd.Format = 0;
				}
			}
			catch
			{
				throw new ConfigFileError("Invalid Format '" + cmd.Format +
					"' specified in " + scope);
			}

			// Preamble fields must total exactly 20 bits, since both limits are 20.
			Field[] preambleFields = LoadCommandFields(scope, cmd, true,
				xmlCmd.PreambleFields,
				20,
				20);
			cmd.PreambleFields = new FieldCollection();
			if (preambleFields != null)
			{
				foreach (Field field in preambleFields)
				{
					cmd.PreambleFields.Add(field);
				}
			}

			// Data fields may total 0 to 2072 bits, that is, 259 bytes.
			Field[] dataFields = LoadCommandFields(scope, cmd, false,
				xmlCmd.DataFields, (int)PreambleLength.LENGTH_0,
				259 * 8);
			cmd.DataFields = new FieldCollection();
			int maxToBit = -1;
			// With data fields, the length comes from the highest ToBit of any kept field: a top
			// bit of 11 gives DataFieldLength 12, Length 2 and a 16-bit vector. Skip fields after
			// the last kept field add no length, and an empty list leaves maxToBit at -1, so the
			// length is 0.
			if (dataFields != null)
			{
				foreach (Field field in dataFields)
				{
					if (field.ToBit > maxToBit)
					{
						maxToBit = field.ToBit;
					}

					cmd.DataFields.Add(field);
				}

				cmd.VariableLength = false;
				cmd.DataFieldLength = maxToBit + 1;
				cmd.DataVector = new BitVector(cmd.Length*8);
			}
			else
			{
				// VariableLength must be true before Length is assigned, or the setter throws.
				cmd.VariableLength = true;
				cmd.Length = 0;
				cmd.DataVector = new BitVector(259 * 8);
			}

			foreach (Field preambleField in cmd.PreambleFields)
			{
				preambleField.Value = preambleField.DefaultValue;
			}

			foreach (Field dataField in cmd.DataFields)
			{
				dataField.Value = dataField.DefaultValue;
			}

			return cmd;
		}

		/// <summary>
		/// Lays fields end to end in XML order from bit 0: sizes 4 and 8 give bits 0-3 and 4-11, a
		/// total of 12. Skip-type fields take their bits but yield no Field. Returns null only when
		/// the XML list is null, which LoadCommand treats as no fields.
		/// </summary>
		internal static Field[] LoadCommandFields(string scope, Command cmd,
			bool isPreamble, CommandField[] xmlFields, int minNumBits, int maxNumBits)
		{
			if (xmlFields == null)
			{
				return null;
			}

			// Marks which bits are taken; sized to maxNumBits, so only in-range bits are tracked.
			bool[] bitUsed = new bool[maxNumBits];
			int i;
			for (i = 0; i < maxNumBits; i++)
			{
				bitUsed[i] = false;
			}

			int numBits = 0;

			List<Field> fields = new List<Field>();

			foreach (CommandField xmlField in xmlFields)
			{
				Field field;
				if (isPreamble)
				{
					field = new CommandPreambleField(cmd);
				}
				else
				{
					field = new CommandDataField(cmd);
				}

				// LoadCommand the field bitRange
				int fromBit = numBits;
				int toBit = fromBit + (xmlField.Size - 1);
				numBits += xmlField.Size;
				// Bits past maxNumBits are left to the "Too many bits" check below.
				for (int bit = fromBit; bit <= toBit && bit < maxNumBits; bit++)
				{
					// Because bits are assigned consecutively this check fires only if a size is
					// zero or negative makes ranges collapse.
					if (bitUsed[bit])
					{
						throw new ConfigFileError("Field '" + xmlField.Id + "' overlaps another field in " + scope);
					}
					bitUsed[bit] = true;
				}

				// Process readable fields
				if (xmlField.Type != XML.CommandFieldMode.Skip)
				{
					// Convert from XML.CommandFieldMode to AccessMode
					AccessMode fieldMode;
					switch (xmlField.Type)
					{
						case XML.CommandFieldMode.ReadWrite:
							fieldMode = AccessMode.ReadWrite;
							break;
						case XML.CommandFieldMode.ReadOnly:
							fieldMode = AccessMode.ReadOnly;
							break;
						case XML.CommandFieldMode.WriteOnly:
							fieldMode = AccessMode.WriteOnly;
							break;
						default:
							throw new ConfigFileError("Invalid Type.  Field '" + xmlField.Id + "', " + scope);
					}

                    // Fills the field from its XML attributes and the bit range computed above.
                    DSPPlatform.LoadField(
                        scope,
                        field,
						xmlField.Id,
						xmlField.Description,
						fieldMode,
						xmlField.DataType,
						xmlField.DefaultValue,
						fromBit,
						toBit,
						xmlField.Values);

					fields.Add(field);
				}
			}

			// These checks run on the running total after all fields: first below minNumBits, then
			// above maxNumBits, then any unmarked bit below the total.
			if (numBits < minNumBits)
			{
				throw new ConfigFileError(
					string.Format(
						"Expected {0} bits defined in {1} fields for {2}.",
						minNumBits,
						isPreamble ? "preamble" : "data",
						scope));
			}
			if (numBits > maxNumBits)
			{
				throw new ConfigFileError(
					string.Format(
						"Too many bits (> {0}) defined in {1} fields for {2}.",
						maxNumBits,
						isPreamble ? "preamble" : "data",
						scope));
			}

			for (i = 0; i < numBits; i++)
			{
				if (!bitUsed[i])
				{
					throw new ConfigFileError(
						string.Format(
							"Gap found at bit {0} in {1} fields for {2}.",
							i,
							isPreamble ? "preamble" : "data",
							scope));
				}
			}

			return fields.ToArray();
		}

		#endregion Members
	}
}

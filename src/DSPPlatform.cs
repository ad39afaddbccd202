/*
 * Builds a DSP platform's runtime model from its XML configuration. The constructor only records
 * the platform's identity and its XML. Load must then be called to refill the owning TestLib with
 * location sets, register Locations, memory blocks and commands. Load indexes the register files,
 * expands each location set into Locations (plain and repeated registers) or into one Memory, and
 * then loads the commands. On bad input it throws ConfigFileError with a scope string that names
 * the place in the configuration. LoadRegister, LoadRegisterFields, LoadField and LoadValues build
 * each Location, its bit fields and its named selection values in turn.
 */
using System; 
using System.Collections.Generic;
//----------------------------------------------------------------
namespace ZalteVan.COMMIFNet.TestLibrary {
    
	/// <summary>
	/// Exposed to COM through IDSPPlatform, whose explicit members hand COM clients int views of
	/// the uint codes.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
	[System.Runtime.InteropServices.Guid("DD725992-F532-4510-A1C4-C417BC92424C")]
	[System.Runtime.InteropServices.ClassInterface(System.Runtime.InteropServices.ClassInterfaceType.None)]
    public class DSPPlatform : IDSPPlatform {

        //--
		public string Name { get; internal set; }
		public string Description { get; internal set; }
		public uint ICCode { get; internal set; }
		/// <summary>
		/// The cast reinterprets the uint, so in an unchecked context a code above int.MaxValue
		/// reaches COM as a negative int.
		/// </summary>
		int IDSPPlatform.ICCode { get { return (int) ICCode; } }
		public uint FlippedICCode { get; internal set; }
		int IDSPPlatform.FlippedICCode { get { return (int) FlippedICCode; } }
		public override string ToString() {
			return Name;
		}

        /// <summary>
        /// Filled from comma-separated XML lists by Load and replaced on each call; these stay null
        /// until Load runs.
        /// </summary>
        internal List<string> SDAAffectingRegisters { get; set; }
        internal List<string> SDAAffectingCommands { get; set; }

		//--
		internal XML.DSPPlatform XMLConfig { get; set; }
		internal TestLib TestLib { get; set; }
        internal DSPPlatform (TestLib lib, string name, string description, uint icCode, XML.DSPPlatform xmlConfig) {
			TestLib = lib;
			Name = name;
			Description = description;
			ICCode = icCode;
			// The byte cast keeps only bits 0..7 of icCode, so FlippedICCode is derived from the
			// low byte alone while ICCode keeps the full value.
			BitVector icBits = new BitVector(new byte[] {(byte) icCode});
			FlippedICCode = icBits.Range(0, 7).GetFlippedValue();
			XMLConfig = xmlConfig;
		}
		//-------------------------------
		//-------------------------------
		//-------------------------------
        
        public void Load() {
            // String.Split keeps entries as written, so "A, B" yields "A" and " B" with its space,
            // and an empty attribute yields one empty entry.
            SDAAffectingRegisters = new List<string>();
            if (XMLConfig.SDAAffectingRegisters != null)
                SDAAffectingRegisters.AddRange(XMLConfig.SDAAffectingRegisters.Split(new char[] { ',' }));
            SDAAffectingCommands = new List<string>();
            if (XMLConfig.SDAAffectingCommands != null)
                SDAAffectingCommands.AddRange(XMLConfig.SDAAffectingCommands.Split(new char[] { ',' }));
            // Register files are keyed by TypeId text so that location sets can refer to them by
            // RegisterFileRef.Id. Duplicates are rejected here, before any TestLib state is reset.
            Dictionary<string, XML.RegisterFile> regFiles = new Dictionary<string, XML.RegisterFile>();
			String loadScope1 = "platform '" + Name + "'.";
			foreach (XML.RegisterFile regfile in XMLConfig.RegisterFiles) {
				if (regFiles.ContainsKey(regfile.TypeId.ToString()))
					throw new ConfigFileError("Duplicate register file '" + regfile.TypeId.ToString() + "' found in " + loadScope1);
				regFiles[regfile.TypeId.ToString()] = regfile;
			}
			// All of TestLib's command and location state is replaced before parsing, so if a
			// ConfigFileError is thrown partway, TestLib is left partly filled with no platform
			// current. CurrentDSPPlatform is only set to this one at the very end.
			TestLib.Commands = new CommandCollection();
			TestLib.LocationSets = new LocationSetCollection();
			TestLib.Locations = new LocationCollection(false);
			TestLib.InternalSelectedLocations = new List<Location>();
			TestLib.SelectedLocations = new SelectedLocationCollection(TestLib.InternalSelectedLocations);
			TestLib.CurrentDSPPlatform = null;
			TestLib.CurrentApplication = null;
			// Each XML location set becomes exactly one LocationSet. It holds either register
			// Locations or a single Memory, never both and never neither.
			foreach (XML.LocationSet locset in XMLConfig.LocationSets) {
				LocationSet loaded_locset = new LocationSet(locset.Id);
				String loadScope2 = "location set '" + locset.Id + "', platform '" + this.Name + "'.";
				if (locset.Labels != null)
					throw new ConfigFileError("Labels found in " + loadScope2 + "  Labels should only be defined inside Application location sets, not Platform location sets.");
				if (locset.RegisterFileRef == null && locset.Memory == null)
					throw new ConfigFileError("Expected to find a RegisterFileRef or Memory element in " + loadScope2);
				if (locset.RegisterFileRef != null && locset.Memory != null)
					throw new ConfigFileError("Cannot have both a RegisterFileRef and Memory element in " + loadScope2);
				XML.RegisterFile regfile = null;
				if (locset.RegisterFileRef != null) {		//Register File
					if (!regFiles.ContainsKey(locset.RegisterFileRef.Id))
						throw new ConfigFileError("Undefined register file referenced in " + loadScope2);
					regfile = regFiles[locset.RegisterFileRef.Id];
					// The scope is rebuilt to name the register file or memory block, so later
					// errors in this set point there instead of at the set.
					loadScope2 = "register file '" + regfile.TypeId.ToString() + "', platform '" + this.Name + "'.";
				} else {
					loadScope2 = "memory '" + locset.Memory.BlockId + "'.";
				}
				// The bus must be exactly "X" or "Y", matched case-sensitively. Any other text, or
				// a missing attribute, falls to default and throws.
				Bus locsetBus = Bus.X;
				switch (locset.Bus) {
					case "X":
						locsetBus = Bus.X;
						break;
					case "Y":
						locsetBus = Bus.Y;
						break;
					default:
						throw new ConfigFileError("Invalid bus '" + locset.Bus + "' specified in " + loadScope2);
				}
                uint locsetStartAddr = 0;
				try {
					// StartAddress is read as hex, so "100" gives 256. Register Addr, BaseAddr,
					// multiplier and repeat bounds below are read as decimal.
					locsetStartAddr = Convert.ToUInt32(locset.StartAddress, 16);
				} catch {
					throw new ConfigFileError("Invalid start address '" + locset.StartAddress + "' specified in " + loadScope2);
				}
				if (locset.RegisterFileRef != null) {
					//Load all the register file's registers
					if (regfile.Registers != null) {
						foreach (XML.Register reg in regfile.Registers) {
							uint offset = 0;
							try {
								// Addr is a decimal offset added to the hex start address: start
								// "100" and Addr "8" place the register at 264.
								offset = Convert.ToUInt32(reg.Addr);
							} catch {
								throw new ConfigFileError("Invalid address '" + reg.Addr + "' specified in register '" + reg.Id + "', " + loadScope2);
							}
							String loadScope3 = "register '" + reg.Id.ToString() + "', " + loadScope2;
							Location regLoc = LoadRegister(loadScope3, locset.Id, regfile.TypeId.ToString(), reg.Id.ToString(), locsetBus, locsetStartAddr + offset, reg.FromBit,
								reg.ToBit, reg.Type, reg.ResetValue, reg.Description, reg.Fields, reg.DataType);
							// Uniqueness is checked on the full Name that LoadRegister builds
							// after stripping the text up to the first underscore. "A_GAIN" and
							// "B_GAIN" in one set therefore both become "set.GAIN" and collide.
							if (loaded_locset.Locations.Contains(regLoc.Name))
								throw new ConfigFileError("Duplicate location '" + regLoc.Name + "', location set '" + loaded_locset.Name + "', platform '" + Name + "'.");
							loaded_locset.Locations.Add(regLoc);
							// Each register goes both into its own set and into TestLib's flat
							// Locations list. Subscribing SelectedChanged lets TestLib follow
							// selection changes.
							TestLib.Locations.Add(regLoc);
							regLoc.SelectedChanged += TestLib.LocationSelectedChanged;
						}
					}
					//Load all the register file's repeated registers
					if (regfile.RepeatedRegisters != null) {
						// This keeps the register-file scope, so each repeated register's scope is
						// built from it fresh instead of nesting the previous register's scope.
						String regfileScope = loadScope2;
						foreach (XML.RepeatedRegister repReg in regfile.RepeatedRegisters) {
							uint baseAddr = 0;
							// Each repeated register's scope names it alone, before the register
							// file.
							loadScope2 = "repeated register '" + repReg.Id + "', " + regfileScope;
							try {
								baseAddr = Convert.ToUInt32(repReg.BaseAddr);
							} catch {
								throw new ConfigFileError("Invalid BaseAddr '" + repReg.BaseAddr + "' specified in " + loadScope2);
							}
							uint addrOffsetMultiplier = 0;
							try {
								addrOffsetMultiplier = Convert.ToUInt32(repReg.xAddrOffsetMultiplier);
							} catch {
								throw new ConfigFileError("Invalid xAddrOffsetMultiplier '" + repReg.xAddrOffsetMultiplier + "' specified in " + loadScope2);
							}
							uint repeatFrom = 0;
							try {
								repeatFrom = Convert.ToUInt32(repReg.RepeatFrom);
							} catch {
								throw new ConfigFileError("Invalid RepeatFrom '" + repReg.RepeatFrom + "' specified in " + loadScope2);
							}
							uint repeatTo = 0;
							try {
								repeatTo = Convert.ToUInt32(repReg.RepeatTo);
							} catch {
								throw new ConfigFileError("Invalid RepeatTo '" + repReg.RepeatTo + "' specified in " + loadScope2);
							}
							// The range is inclusive: RepeatFrom 0 and RepeatTo 3 give four
							// registers, and a RepeatFrom above RepeatTo gives none.
							for (uint x = repeatFrom; x <= repeatTo; x++) {
                                // Every 'x' and 'X' in the Id is replaced by the index, so
                                // "CHx_GAIN" with x=2 becomes "CH2_GAIN". Any other x in the Id is
                                // replaced as well.
                                String regName = repReg.Id.ToString().Replace("x", x.ToString()).Replace("X", x.ToString());
								String loadScope3 = "register '" + regName + "', " + loadScope2;
								// The address is start + BaseAddr + x * xAddrOffsetMultiplier.
								// Start "100" (256), BaseAddr 16, multiplier 4 and x=2 give 256 +
								// 16 + 8 = 280.
								Location regLoc = LoadRegister(loadScope3, locset.Id, regfile.TypeId.ToString(), regName, locsetBus,
									locsetStartAddr + baseAddr + (x * addrOffsetMultiplier), repReg.FromBit, repReg.ToBit, repReg.Type, repReg.ResetValue, repReg.Description, repReg.RepeatedFields, repReg.DataType);
								if (loaded_locset.Locations.Contains(regLoc.Name))
									throw new ConfigFileError("Duplicate location '" + regLoc.Name + "', location set '" + loaded_locset.Name + "', platform '" + Name + "'.");
								loaded_locset.Locations.Add(regLoc);
								TestLib.Locations.Add(regLoc);
								regLoc.SelectedChanged += TestLib.LocationSelectedChanged;
							}
						} //foreach RepeatedRegister
					} //if RepeatedRegisters != null
				} else {
					//Memory
					int memLength = 0;
					try {
						// The memory size is decimal. Together with the hex start address and the
						// bus it describes the block, and a memory set carries no Locations.
						memLength = Convert.ToInt32(locset.Memory.Size);
					} catch {
						throw new ConfigFileError("Invalid memory size '" + locset.Memory.Size + "' specified in " + loadScope2);
					}
					loaded_locset.Memory = new Memory();
					loaded_locset.Memory.Name = locset.Memory.BlockId.ToString();
					loaded_locset.Memory.Address = locsetStartAddr;
					loaded_locset.Memory.Bus = locsetBus;
					loaded_locset.Memory.Length = memLength;
				}
                // Set names must be unique across the platform, and the check runs once the set is
                // complete.
                if (TestLib.LocationSets.Contains(loaded_locset.Name))
					throw new ConfigFileError("Duplicate location set '" + loaded_locset.Name + "', platform '" + Name + "'.");
				TestLib.LocationSets.Add(loaded_locset);
			} //foreach LocationSet
			foreach (XML.Command command in XMLConfig.Commands) {
				// Commands load after every location set, so each command is built while this
				// platform's locations and sets are already in TestLib.
				Command cmd = Command.LoadCommand(TestLib, "platform '" + Name + "'", command);
				if (TestLib.Commands.Contains(cmd.Name))
					throw new ConfigFileError("Duplicate command '" + cmd.Name + "', platform '" + Name + "'.");
				TestLib.Commands.Add(cmd);
			} //foreach Command
			TestLib.CurrentDSPPlatform = this;
        }
        /// <summary>
        /// Builds one Location from a register description and returns it unselected. The caller
        /// adds it to collections and wires its events.
        /// </summary>
        private Location LoadRegister(string scope, string locsetName, string regfileName, string name, Bus bus, uint addr, int frombit, int tobit, XML.TypeInputSelects xmlType, string resetValue, string description, XML.Field[] xmlFields, XML.DataType xmlDataType) {
			//Load the properties
			Location ret = new Location();
            // Drops the text up to the first underscore: "CTRL_GAIN" in set "regs" becomes
            // "regs.GAIN". "GAIN" (no underscore) and "GAIN_" (underscore last) stay whole.
            int prefix = name.IndexOf('_');
            if (prefix >= 0 && prefix < (name.Length - 1))
                name = name.Substring(prefix + 1);
			ret.Name = locsetName + "." + name;
			ret.Description = description;
			ret.Bus = bus;
			ret.Address = addr;
			// Normalizes the range so that FromBit <= ToBit: bits given as 15 and 0 become FromBit
			// 0 and ToBit 15.
			if (frombit > tobit) {
				ret.ToBit = frombit;
				ret.FromBit = tobit;
			} else { 
				ret.FromBit = frombit;
				ret.ToBit = tobit;
			}
			// The hidden and SDA variants fold into the plain ReadWrite, ReadOnly, WriteOnly or
			// Mixed modes, and any unlisted value becomes ReadOnly.
			switch (xmlType) {
				case XML.TypeInputSelects.ReadWrite: ret.AccessMode = AccessMode.ReadWrite; break;
				case XML.TypeInputSelects.ReadOnly: ret.AccessMode = AccessMode.ReadOnly; break;
				case XML.TypeInputSelects.ReadWriteHidden: ret.AccessMode = AccessMode.ReadWrite; break;
				case XML.TypeInputSelects.WriteOnlyHidden: ret.AccessMode = AccessMode.WriteOnly; break;
				case XML.TypeInputSelects.SDARW: ret.AccessMode = AccessMode.ReadWrite; break;
				case XML.TypeInputSelects.SDARO: ret.AccessMode = AccessMode.ReadOnly; break;
				case XML.TypeInputSelects.SDAHW: ret.AccessMode = AccessMode.ReadWrite; break;
				case XML.TypeInputSelects.SDAMixed: ret.AccessMode = AccessMode.Mixed; break;
				case XML.TypeInputSelects.SDAHidden: ret.AccessMode = AccessMode.ReadOnly; break;
				default: ret.AccessMode = AccessMode.ReadOnly; break;
			}
			// A DataType Id must name an entry in TestLib.DataTypes. Configuration errors from the
			// type are rethrown with this register's scope added.
			if (xmlDataType != null) {
				if (TestLib.DataTypes.Contains(xmlDataType.Id)) {
					ret.Type = TestLib.DataTypes[xmlDataType.Id];
					try {
						ret.TypeConfiguration = ret.Type.GetConfigurationObject(xmlDataType.TypeParameters);
					} catch (ConfigFileError cfe) {
						throw new ConfigFileError(cfe.Message + " in " + scope);
					}
				} else throw new ConfigFileError("Unrecognized Type id='" + xmlDataType.Id + "' specified in " + scope);
			} else {
				ret.Type = null;
				ret.TypeConfiguration = null;
			}
			if (xmlFields != null) {
				// A single field of Size 0 means the register is not split. That field's Values
				// become the register's own selection values, and Fields stays null.
				if ((xmlFields.Length == 1) && (xmlFields[0].Size == 0)) {
					if (xmlFields[0].Values != null)
						ret.SelectionValues = LoadValues(scope, xmlFields[0].Values);
					else
						ret.SelectionValues = null;
					ret.Fields = null;
				} else {
					ret.Fields = new FieldCollection();
					Field[] loadedFields = LoadRegisterFields(scope, ret, xmlFields);
					foreach (Field field in loadedFields) {
						if (ret.Fields.Contains(field.Name))
							throw new ConfigFileError("Duplicate field name '" + field.Name + "' " + scope);
						ret.Fields.Add(field);
					}
					// With no ResetValue, the default is the value assembled by
					// LoadRegisterFields, which wrote each field's default into this Location's
					// Value through LocationField.
					if ((resetValue == null) || (resetValue.Length == 0)) {
                        ret.DefaultValue = ret.Value;
					}
				}
			} else {
				ret.Fields = null;
			}
			// A ResetValue is applied after the fields and overrides the assembled value. Text
			// with a "0x" prefix is hex and anything else is decimal, so "0x1F" and "31" both give
			// 31. With neither fields nor ResetValue, DefaultValue and Value stay 0.
			if ((resetValue != null) && (resetValue.Length > 0)) {
				try {
					if (resetValue.ToLowerInvariant().StartsWith("0x"))
						ret.DefaultValue = Convert.ToUInt32(resetValue, 16);
					else
						ret.DefaultValue = Convert.ToUInt32(resetValue);
					ret.Value = ret.DefaultValue;
				} catch {
					throw new ConfigFileError("Invalid ResetValue '" + resetValue + "' specified in " + scope);
				}
			}
			// A new Location is already unselected, so this raises no SelectedChanged.
			ret.Selected = false;
			return ret;
		}
		/// <summary>
		/// Lays the fields out from bit 0 upward in XML order using only their Size. Sizes 4, 1 and
		/// 3 give bits 0..3, 4..4 and 5..7.
		/// </summary>
		internal Field[] LoadRegisterFields(string scope, Location loc, XML.Field[] xmlFields) {
			List<Field> ret = new List<Field>();
			int toBit = 0;
			foreach (XML.Field field in xmlFields) {
				LocationField loaded_field = new LocationField(loc);
				
				// Explicit bit attributes are rejected. Any value of zero or more counts as
				// present, so absent attributes must read as negative.
				if (field.ToBit >= 0 || field.FromBit >= 0 || field.Bit >= 0)
					throw new ConfigFileError("Unexpected FromBit, ToBit, or Bit attribute in field '" + field.Id.ToString() + "', location '" + loc.Name + "', " + scope + ".");
				
				int fromBit = toBit;
				int adjToBit = fromBit + field.Size - 1;
				// toBit advances before the reserved check, so a skipped reserved field still
				// occupies its bits.
				toBit += field.Size;
				String fieldName = field.Id.ToString();
                // Removes the location's full Name followed by an underscore from the field id.
                fieldName = fieldName.Replace(loc.Name + "_", "");
				if (fieldName.ToLowerInvariant().Contains("reserved"))
					continue;
				LoadField(scope, loaded_field, fieldName, field.Description, AccessMode.ReadWrite, field.DataType, field.ResetValue, fromBit, adjToBit, field.Values);
                // Writing the default through LocationField also sets those bits in the owning
                // Location's Value, which can raise its ValueChanged.
                loaded_field.Value = loaded_field.DefaultValue;
				ret.Add(loaded_field);
			}
			return ret.ToArray();
        }
//--
		internal static void LoadField(string scope, Field field, string name, string description, AccessMode accessMode, XML.DataType xmlDataType, string defaultValue, int fromBit, int toBit, XML.Value[] xmlValues) {
			field.Name = name;
			field.Description = description;
			field.AccessMode = accessMode;
			scope = "field '" + name + "' " + scope;
			if (xmlDataType != null) {
				if (TestLib.DataTypes.Contains(xmlDataType.Id)) {
					field.Type = TestLib.DataTypes[xmlDataType.Id];
					try {
						field.TypeConfiguration = field.Type.GetConfigurationObject(xmlDataType.TypeParameters);
					} catch(ConfigFileError cfe) {
						throw new ConfigFileError(cfe.Message +" in field '"+name+"', "+scope);
					}
				} else throw new ConfigFileError("Unrecognized Type id='" + xmlDataType.Id + "' specified in " + scope);
			} else {
				field.Type = null;
				field.TypeConfiguration = null;
			}
			if ((defaultValue != null) && (defaultValue.Length > 0)) {
				try {
					if (defaultValue.ToLowerInvariant().StartsWith("0x"))
						field.DefaultValue = Convert.ToUInt32(defaultValue, 16);
					else
						field.DefaultValue = Convert.ToUInt32(defaultValue);
				} catch {
					throw new ConfigFileError("Invalid ResetValue '" + defaultValue + "' specified in " + scope);
				}
			} else field.DefaultValue = 0;
			field.FromBit = fromBit;
			field.ToBit = toBit;
			if (xmlValues != null) {
				field.SelectionValues = LoadValues(scope, xmlValues);
			} else field.SelectionValues = null;
		}
        /// <summary>
        /// A name containing x is read as binary with each x taken as 0, so "1x1" becomes "101",
        /// which is 5. Other names are read as decimal, so "12" is 12. Null or unparsable names are
        /// skipped without error, and the original name text is kept.
        /// </summary>
        internal static SelectionValue[] LoadValues(string scope, XML.Value[] xmlValues) {
            List<SelectionValue> ret = new List<SelectionValue>();
            foreach (XML.Value val in xmlValues) {
                if (val.Name != null) {
                    String x = val.Name.ToLowerInvariant();
                    uint n;
                    try {
                        if (x.Contains("x")) {
                            n = Convert.ToUInt32(x.Replace('x', '0'), 2);
                        } else n = Convert.ToUInt32(x, 10);
                    } catch {
                        //name is Invalid
                        continue;
                    }
                    ret.Add(new SelectionValue(val.Name, val.Data, n, val.Description));
                }
            }
            return ret.ToArray();
        }
        //----------------------------------------------------------------
    }
}
